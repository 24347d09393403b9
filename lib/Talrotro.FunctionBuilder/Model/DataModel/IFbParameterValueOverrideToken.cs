namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// An override held by one parameter value.
    /// </summary>
    public interface IFbParameterValueOverrideToken : IFbOverrideToken
    {
    }
}
