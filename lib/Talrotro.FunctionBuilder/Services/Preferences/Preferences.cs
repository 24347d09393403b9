namespace Talrotro.FunctionBuilder.Services.Preferences
{
    /// <summary>The user's preferences, with the values a first session starts from.</summary>
    public class Preferences
    {
        /// <summary>The builder window's width; 0 until the user resizes it, meaning the default width.</summary>
        public int WindowWidth { get; set; }

        /// <summary>How optional parameters are written to the formula, 1 to 4 (see the preferences dialog).</summary>
        public int SaveFormat { get; set; } = 1;

        public bool ShowHintInPrompt { get; set; } = true;

        public bool HintShouldAnimate { get; set; } = true;

        /// <summary>Shows the welcome splash; cleared once it has been shown.</summary>
        public bool ShowSplash { get; set; } = true;

        /// <summary>Moves the builder to the cell the user selects in the spreadsheet.</summary>
        public bool AutoEditOnCellChanged { get; set; } = true;
    }
}
