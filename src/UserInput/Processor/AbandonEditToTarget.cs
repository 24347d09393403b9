/*
 * Abandons an edit. When the selected token is a placeholder value of a multi-value,
 * placeholder-capable parameter, and a saved cancellation snapshot exists that is a placeholder
 * with non-blank text for the same parameter id, the snapshot's text is written back, all editing
 * ends and the pipeline stops. In every other case an AbandonEditToTarget action is queued for the
 * view model.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	public class AbandonEditToTarget : BaseUserActionProcessor
	{
		public override void UpdateContext(IUserActionContext context)
		{
			LogAndDebugWrite("AbandonEditToTarget");
            if (context.SelectedToken is IFbParameterValueToken pvt && pvt.Parameter.IsSupportsMultiValue && pvt.Parameter.IsSupportsPlaceholderValues
                && pvt.IsPlaceholderValue
                && EditCancellation != null && EditCancellation.Data != null && !string.IsNullOrWhiteSpace(EditCancellation.Data.Text)
                && string.Equals(EditCancellation.Data.ParameterId, pvt.Parameter.ParameterId) && EditCancellation.Data.IsPlaceholderValue)
            {
                pvt.SetStringValue(EditCancellation.Data.Text);
                pvt.IsPlaceholderValue = false;
                // Clearing the snapshot, together with the flag reset above, sends a second
                // abandon on the same token to the else branch.
                EditCancellation.Data = null;
                context.UnEditAll();
                context.StopPipeline();
            }
            else
            {
                context.ViewModelActions.Add(
                    new FunctionBuilderViewModelAction() { Action = ViewModelActionEnum.AbandonEditToTarget });
            }
        }
	}
}
