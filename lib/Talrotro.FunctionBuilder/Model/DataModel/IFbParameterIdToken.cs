namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// The id of a parameter token.
    /// </summary>
    public interface IFbParameterIdToken : IFbTextToken
    {
        IFbParameterToken Parameter { get; }

        IFbFunctionToken Function { get; }
    }
}
