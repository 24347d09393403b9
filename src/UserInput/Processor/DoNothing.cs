/*
 * Logs its name and leaves the context, tokens and selection unchanged.
 */
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class DoNothing : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("DoNothing");
        }
    }
}
