/*
 * Queues a single CycleDisplayMode view-model action without touching tokens or selection; the
 * mode change itself is left to whatever consumes context.ViewModelActions.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class CycleDisplayMode : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("CycleDisplayMode");
            
            context.ViewModelActions.Add(new FunctionBuilderViewModelAction { Action = ViewModelActionEnum.CycleDisplayMode });
        }
    }
}
