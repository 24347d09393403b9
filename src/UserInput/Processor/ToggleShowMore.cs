/*
 * Queues a ToggleShowMore autocomplete action that carries the currently selected token, which may
 * be null. Tokens and selection are unchanged; the toggle takes effect wherever
 * AutocompleteActions is consumed.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ToggleShowMore : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ToggleShowMore");
            context.AutocompleteActions.Add(
                new AutocompleteViewModelAction() { Action = AutocompleteViewModelActionEnum.ToggleShowMore, Token = context.SelectedToken });
        }
    }
}
