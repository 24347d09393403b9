/*
 * Delegates to Helper.SetInterlockedParameterValues with the whole context; beyond logging its
 * name, the processor adds no logic of its own.
 */
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class SetInterlockedParameters : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("SetInterlockedParameters");

            Helper.SetInterlockedParameterValues(context);
        }
    }
}
