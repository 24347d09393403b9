/*
 * Queues a ToggleAutocomplete action for the autocomplete view model against the current edit
 * token, which is null when nothing is being edited; no token is altered here.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ToggleAutocomplete : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ToggleAutocomplete");

            context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.ToggleAutocomplete, Token = context.EditToken });
        }
    }
}
