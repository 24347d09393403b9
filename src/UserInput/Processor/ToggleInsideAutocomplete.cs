/*
 * Adds a ToggleInsideAutocomplete request to context.AutocompleteActions, tagged with the current
 * edit token (null outside edit mode); tokens, selection and view-model actions stay as they are.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ToggleInsideAutocomplete : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ToggleInsideAutocomplete");
            
            context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.ToggleInsideAutocomplete, Token = context.EditToken });
        }
    }
}
