/*
 * Writes the autocomplete hint for a mandatory fields parameter while one of its values is being
 * edited. It finds the value token either from the selection or from the edit token's parent, then
 * takes the parameter token from that value's parent. The hint covers only the literal state and
 * the host type; the parameter name is not used in the text.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class FieldsParameterHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("FieldsParameterHintProcessor");
            // A single-value parameter is selected itself while its value is edited.
            var vtok = context.SelectedToken as IFbParameterValueTokenViewModel ?? context.EditToken?.Parent as IFbParameterValueTokenViewModel;
            var pidtok = context.SelectedToken as IFbParameterTokenViewModel;
            if (vtok != null)
            {
                // A found value token overrides the selection, so the parameter checks below
                // always apply to the value's own parent.
                pidtok = vtok.Parent as IFbParameterTokenViewModel;
            }
            // If any check fails, HintText is left unchanged.
            if (context.FunctionToken != null && context.FunctionMetadata != null && context.ParameterMetadata != null &&
                pidtok != null &&
                !string.IsNullOrWhiteSpace(pidtok.ParameterId) &&
                !string.IsNullOrWhiteSpace(pidtok.DisplayName) &&
                pidtok.IsMandatory)
            {
                var currentParameterDisplayName = pidtok.DisplayName;
                var nextParameterMetadata = context.FunctionMetadata.Parameters.FollowingItem(context.ParameterMetadata);
                if (nextParameterMetadata != null && nextParameterMetadata.IsMandatory)
                {
                    var nextParameterDisplayName = nextParameterMetadata.DisplayName;
                }
                // With no edit token, nothing is written, even when the guard passed.
                if (context.EditToken != null)
                {
                    if (vtok != null)
                    {
                        // A literal value means autocomplete is off, so the switch-on instruction
                        // is shown and the method returns.
                        if (vtok.IsValueLiteral)
                        {
                            context.HintText = "‘Auto-Complete’ is off. Ctrl-Q to switch ‘Auto-Complete’ on. Tab/Shift-Tab to navigate.";
                            return;
                        }

                        // Hosts other than the command line mention cell references and Ctrl+Q.
                        // The command line gets arrow-key list movement instead.
                        context.HintText =
                            (context.HostingApp != HostingAppEnum.CommandLine) ?
                            "‘Auto-Complete’ is on. To reference a cell, click on the cell or Ctrl+Q to switch ‘Auto-Complete’ off. Tab/Shift-Tab to navigate."   
                            :
                            "Use \\u2193 or \\u2191 to move in the ‘Auto-Complete’ list. Tab/Shift-Tab to navigate.";

                        context.HintText = context.HintText.Unescape();
                    }
                    else
                    {
                        // This is reached when an edit is in progress but no value token was found
                        // from either the selection or the edit token.
                        context.HintText = "Error in FieldsParameterHintProcessor";
                    }
                }
            }
        }
    }
}
