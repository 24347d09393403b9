/*
 * Keeps the IsValueLiteral flag in step with whether the edit token's text parses as an external
 * value reference. The flag sits on the edit token when it is a parameter id token, and otherwise
 * on its parent value token. Nothing is changed when that parent value token belongs to a
 * parameter whose quote mode is known. A view-model refresh is requested only when a flag actually
 * flips.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Parsers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	public class CheckForExcelRefOrRange : BaseUserActionProcessor
	{
		[Dependency]
		public IExternalValueReferenceParser ExternalValueReferenceParser { get; set; }

        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("CheckForExcelRefOrRange");
            // Without text there is nothing to parse, so both flags keep their current values.
            if (context.EditToken == null || context.EditToken.Text == null)
            {
                return;
            }
            var pit = context.EditToken as IFbParameterIdToken;
            var vt = context.EditToken.Parent as IFbParameterValueToken;
            if (vt != null && vt.Parameter.QuoteMode != QuoteModeEnum.Unknown)
            {
                return;
            }

            bool changed = false;

            // Each branch sets the flag on a match and clears it on a miss. For example, a
            // literal-flagged token whose text no longer parses is cleared. The text parsed is
            // always the edit token's own, even when the flag lives on the parent value token.
            if (pit != null)
            {
                if (ExternalValueReferenceParser.GetIsExternalValueReference(context.EditToken.Text))
                {
                    if (!pit.IsValueLiteral)
                    {
                        pit.IsValueLiteral = true;
                        changed = true;
                    }
                }
                else if (pit.IsValueLiteral)
                {
                    pit.IsValueLiteral = false;
                    changed = true;
                }
            }
            else if (vt != null)
            {
                if (ExternalValueReferenceParser.GetIsExternalValueReference(context.EditToken.Text))
                {
                    if (!vt.IsValueLiteral)
                    {
                        vt.IsValueLiteral = true;
                        changed = true;
                    }
                }
                else if (vt.IsValueLiteral)
                {
                    vt.IsValueLiteral = false;
                    changed = true;
                }
            }

            // No refresh is requested when the flag already matched, so edits that keep the same
            // kind of text cause no view-model update.
            if (changed) context.IsVmUpdateRequired = true;
        }
	}
}
