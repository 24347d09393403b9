/*
 * Examines a user-action context and reports which kind of token, if any, to add before or after,
 * with None as the zero result.
 */
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IPrependAndAppendTokenAnalyzer
    {
        PrependResultEnum AnalyzePrepend(IUserActionContext context);
        AppendResultEnum AnalyzeAppend(IUserActionContext context);
    }
}
