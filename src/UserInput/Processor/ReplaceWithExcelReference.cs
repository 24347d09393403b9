/*
 * While a token is being edited, replaces its text with the text carried by the user action. It
 * marks the parameter ID token, or the enclosing value token, as a literal value. It then queues
 * the literal value editor if that editor is not already selected. Outside edit mode, or when
 * there is neither a parameter value token nor an ID token in edit, nothing changes.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ReplaceWithExcelReference : BaseUserActionProcessor
    {
        [Dependency]
        public UpdateAutocomplete UpdateAutocomplete { get; set; }
        [Dependency]
        public EditTokenValue EditTokenValue { get; set; }

        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ReplaceWithExcelReference");

            if (context.EditToken != null)
            {
                if (context.ParameterValueToken != null
                    || context.EditToken is IFbParameterIdToken)
                {
                    // An ID token is flagged directly; otherwise the flag goes on the value token
                    // holding the edit, except for parameters with QuoteMode Never, where the
                    // method returns before any text is written.
                    if (context.EditToken is IFbParameterIdToken idToken)
                    {
                        idToken.IsValueLiteral = true;
                    }
                    else if (context.EditToken.Parent is IFbParameterValueToken valueToken)
                    {
                        // Only ID parameters and quoted-only dual parameters support IF...
                        if (valueToken.Parameter.QuoteMode == QuoteModeEnum.Never)
                            return;

                        valueToken.IsValueLiteral = true;
                    }

                    context.EditToken.Text = context.UserActionData.Text;
                    // The toggle is queued only when the literal editor is not already selected,
                    // so a repeated reference does not switch it back off.
                    if (context.AutocompleteContext.IsLiteralValueEditorSelected == false)
                        context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.ToggleLiteralValueEditor, Token = context.EditToken });
                }
            }
        }
    }
}
