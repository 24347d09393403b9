/*
 * Lists the outcomes of prepend analysis returned by
 * IPrependAndAppendTokenAnalyzer.AnalyzePrepend.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum PrependResultEnum
    {
        None,
        PrependFunctionToken,
        PrependTextBlockToken,
        PrependParameterValueToken,
    }
}
