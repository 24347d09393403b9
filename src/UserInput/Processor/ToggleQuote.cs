/*
 * Only when not hosted in Excel, flips the literal flag on the selected parameter's first value,
 * or on the selected value token, when metadata gives its parameter QuoteMode Always. It then
 * queues an autocomplete toggle if the new flag and the autocomplete display are out of step. Any
 * other selection instead queues a literal-value-editor toggle against the edit token. Under Excel
 * hosting nothing happens.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ToggleQuote : BaseUserActionProcessor
    {
        [Dependency]
        public IHost Host { get; set; }

        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ToggleQuote");

            //
            // Toggle quote not supported when functions are used as arguments. Added an additional check on this.
            //
            if (Host.HostingApp != HostingAppEnum.Excel)
            {
                // A parameter selection resolves to its first value; a parameter with no values,
                // or any other selection, falls back to the selection cast as a value token, which
                // stays null if it is not one.
                IFbParameterValueToken valueToken = null;
                if (context.SelectedToken is IFbParameterToken paramToken)
                    valueToken = paramToken.Values.FirstOrDefault();
                if (valueToken == null)
                    valueToken = context.SelectedToken as IFbParameterValueToken;

                // A null value token or a blank parameter ID skips the metadata lookup and goes
                // straight to the else branch.
                if (valueToken != null && !string.IsNullOrWhiteSpace(valueToken.Parameter.ParameterId)
                    && MetadataHelper.Metadata.TryGetMetadata(valueToken.Parameter.Function.FunctionId, valueToken.Parameter.ParameterId, out _, out var paramMd, false)
                    && paramMd.QuoteMode == QuoteModeEnum.Always)
                {
                    // Toggle any dual-parameter value token.
                    valueToken.IsValueLiteral = !valueToken.IsValueLiteral;
                    // Because && binds tighter than ||, a toggle is queued when the value is now
                    // literal with autocomplete showing, or now non-literal with it inactive; e.g.
                    // a literal value with autocomplete already inactive needs no toggle.
                    if (valueToken.IsValueLiteral && context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcInactive
                        || !valueToken.IsValueLiteral && context.CurrentAutocompleteDisplay == AutocompleteDisplayEnum.AcInactive)
                    {
                        // Only for Blank<->Literal switch, handle switching from Literal->None or None->Literal, where the EditTokenValue is the edit token,
                        // else for Literal<->FieldList handle differently
                        context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.ToggleAutocomplete, Token = context.EditToken });
                    }
                }
                else
                    context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.ToggleLiteralValueEditor, Token = context.EditToken });
            }
        }
    }
}
