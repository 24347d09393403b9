/*
 * Queues a ShowHelp view-model action carrying the function's BbHelpId, looked up in metadata by
 * the current function token's ID. With no function token, no metadata match or a blank help ID,
 * nothing is queued.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ShowFunctionHelp : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ShowFunctionHelp");
            
            if (context.FunctionToken != null
                && Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out var func, false)
                && !string.IsNullOrWhiteSpace(func.BbHelpId))
            {
                context.ViewModelActions.Add(new FunctionBuilderViewModelAction { Action = ViewModelActionEnum.ShowHelp, Text = func.BbHelpId });
            }
        }
    }
}
