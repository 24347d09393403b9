/*
 * Forwards the text being typed to autocomplete as an Update action, which carries the action's
 * text and the edit token. When a function id is being edited, every "=" is first stripped from
 * both the token's text and the typed text. Each such change flags the view model for an update.
 */
using System;
using Talrotro.FunctionBuilder.Common.Parsers;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.Util;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class UpdateAutocomplete : BaseUserActionProcessor
    {
        [Dependency]
        public IExcelRefAndRangeParser ExcelRefAndRangeParser { get; set; }

        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("UpdateAutocomplete");

            // if EditToken is IFbFunctionIdToken, there cannot be a "=" sign in the text content.
            var functionIdToken = context.EditToken as IFbFunctionIdToken;
            if (functionIdToken != null)
            {
                if(!string.IsNullOrWhiteSpace(functionIdToken.Text))
                {
                    // Every "=" is removed, not just a leading one: "=AB=C" becomes "ABC".
                    if (functionIdToken.Text.Contains("="))
                    {
                        functionIdToken.Text = functionIdToken.Text.Replace("=", string.Empty);
                        context.IsVmUpdateRequired = true;
                    }
                }
                if(!string.IsNullOrWhiteSpace(context.UserActionData.Text))
                {
                    // The typed text is cleaned as well, so the Update action below never carries
                    // "=" for a function id.
                    if (context.UserActionData.Text.Contains("="))
                    {
                        context.UserActionData.Text = context.UserActionData.Text.Replace("=", string.Empty);
                        context.IsVmUpdateRequired = true;
                    }
                }
            }

            // Added on every call, whatever the type of the edit token, after any cleaning above.
            context.AutocompleteActions.Add(new AutocompleteViewModelAction
            {
                Action = AutocompleteViewModelActionEnum.Update, Text = context.UserActionData.Text, Token = context.EditToken
            });
        }
    }
}
