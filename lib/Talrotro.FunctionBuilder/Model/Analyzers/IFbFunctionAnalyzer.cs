namespace Talrotro.FunctionBuilder.Model.Analyzers
{
    using Talrotro.FunctionBuilder.Model.DataModel;
    using Talrotro.FunctionBuilder.Model.Enumerations;

    /// <summary>
    /// Function-specific analysis of a function token, registered under the function id.
    /// </summary>
    public interface IFbFunctionAnalyzer
    {
        FbIntradayModeEnum GetIntradayMode(IFbFunctionToken functionToken);
    }
}
