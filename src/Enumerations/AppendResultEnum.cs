/*
 * Lists the outcomes of append analysis returned by IPrependAndAppendTokenAnalyzer.AnalyzeAppend.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum AppendResultEnum
    {
        None,
        AppendFunctionToken,
        AppendTextBlockToken,
        AppendParameterValueToken,
    }
}
