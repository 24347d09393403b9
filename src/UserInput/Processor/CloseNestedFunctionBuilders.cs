/*
 * Logs its name and leaves the context unchanged; no token, selection or view-model action is
 * touched.
 */
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class CloseNestedFunctionBuilders : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("CloseNestedFunctionBuilders");
        }
    }
}
