namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Function arguments kept as the text they were typed, written back after the parameters.
    /// </summary>
    public interface IFbBlobToken : IFbTextToken
    {
        bool IsVisible { get; set; }
    }
}
