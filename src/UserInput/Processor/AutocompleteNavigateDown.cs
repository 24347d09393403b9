/*
 * Adds one MoveDown action to the context's autocomplete action list. It leaves tokens and
 * selection unchanged, and the move itself is carried out wherever AutocompleteActions is
 * consumed.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class AutocompleteNavigateDown : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("AutocompleteNavigateDown");
            context.AutocompleteActions.Add(new AutocompleteViewModelAction() { Action = AutocompleteViewModelActionEnum.MoveDown });
        }
    }
}
