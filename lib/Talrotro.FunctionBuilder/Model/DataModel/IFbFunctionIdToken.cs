namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// The function name of a function token.
    /// </summary>
    public interface IFbFunctionIdToken : IFbTextToken
    {
        IFbFunctionToken Function { get; }
    }
}
