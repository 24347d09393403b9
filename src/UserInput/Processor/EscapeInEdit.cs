using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    /// <summary>
    /// Escape steps back one level: leave the builder, remove an empty nested function, go back to
    /// the previous suggestion display, or cancel the edit.
    /// </summary>
    public class EscapeInEdit : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("EscapeInEdit");

            // If this were an empty function token we would want to toggle pane or delete a nested function...
            if (context.EditToken is IFbFunctionIdToken functionToken)
            {
                // If this is the lone function token, we just exit the function builder...
                var functionTokens = context.TokenHierarchy.GetTokensOfType<IFbFunctionToken>();
                // One function token or fewer means this is the outer function, so escaping leaves
                // the builder instead of removing it.
                if (functionTokens.Count() <= 1)
                {
                    // Queued actions are dropped so the abandon and exit run next, in that order.
                    context.StopPipeline();
                    context.ActionPipeline.Enqueue(UserInputFunctionEnum.AbandonEditToTarget);
                    context.ActionPipeline.Enqueue(UserInputFunctionEnum.ExitFunctionBuilder);
                    return;
                }

                // If this is a nested function, then we want to remove it when we have no other edits...
                else
                {
                    // Only do the below when the nested function token is empty...
                    if (string.IsNullOrWhiteSpace(functionToken.Text) && Helper.RemoveTrailingEmptyFunction(context, context.TokenHierarchy))
                        return;
                }
            }

            // Toggle edit/pane state on parameter token by restoring the previous autocomplete display...
            // N.B. prior commit checked Autocomplete lists only but doesn't seem needed, as fallthrough performs same.
            if (context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcInactive
                && context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcList
                && context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcFieldList
                && context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcDerivativeIdentifier
                && context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcBqlPredicateEditor)
            {
                // The display types excluded above fall to the cancel branch, so these lists close
                // and cancel in one press.
                context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.EditContextChanged, Token = context.EditToken });
            }
            // ...or if we are already in the last mode (back to simple edit) then just abandon the edit.
            else
            {
                // Queued rather than called directly, so it runs after this action in pipeline
                // order.
                context.ActionPipeline.Enqueue(UserInputFunctionEnum.CancelEdit);
            }
        }
    }
}
