namespace Talrotro.FunctionBuilder.Common.Resources
{
    /// <summary>Texts shown in empty token boxes.</summary>
    public static class CommonResources
    {
        /// <summary>Shown in the name box of a new optional parameter or override.</summary>
        public static string OverrideNameWatermarkText
        {
            get { return "Enter name"; }
        }

        /// <summary>Shown in the value box of an optional parameter or override.</summary>
        public static string OverrideValueWatermarkText
        {
            get { return "Enter value"; }
        }
    }
}
