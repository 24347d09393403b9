namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// A token holding editable text.
    /// </summary>
    public interface IFbTextToken : IFbToken
    {
        string Text { get; set; }

        /// <summary>Shown while the text is empty.</summary>
        string WatermarkText { get; set; }
    }
}
