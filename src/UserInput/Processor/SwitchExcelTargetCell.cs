/*
 * Passes the user action's text, unchanged, in a SwitchExcelTargetCell view-model action; no check
 * is made here on the text or on the token state before it is queued.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class SwitchExcelTargetCell : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("SwitchExcelTargetCell");

            context.ViewModelActions.Add(new FunctionBuilderViewModelAction { Action = ViewModelActionEnum.SwitchExcelTargetCell, Text = context.UserActionData.Text });
        }
    }
}
