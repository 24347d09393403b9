/*
 * Writes the hint for a mandatory date parameter, and acts only when the parameter token itself is
 * selected and a value inside it is being edited. The wording depends on three things: whether the
 * value is a literal, whether an autocomplete list item is selected, and whether the host is the
 * command line.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class DateParameterHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("DateParameterHintProcessor");
            // Here the selection must be the parameter token. If a value token is selected, this
            // cast yields null and the method does nothing.
            var parameterToken = context.SelectedToken as IFbParameterTokenViewModel;
            // If any check fails, HintText is left unchanged.
            if (context.FunctionToken != null && context.FunctionMetadata != null && context.ParameterMetadata != null &&
                parameterToken != null &&
                !string.IsNullOrWhiteSpace(parameterToken.ParameterId) &&
                !string.IsNullOrWhiteSpace(parameterToken.DisplayName) &&
                parameterToken.IsMandatory)
            {
                var currentParameterDisplayName = parameterToken.DisplayName;
                var nextParameterMetadata = context.FunctionMetadata.Parameters.FollowingItem(context.ParameterMetadata);
                if (nextParameterMetadata != null && nextParameterMetadata.IsMandatory)
                {
                    var nextParameterDisplayName = nextParameterMetadata.DisplayName;
                }
                // Without an edit token, or when its parent is not a value token, no hint is
                // written.
                if (context.EditToken != null)
                {
                    // The value token comes from the edit token's parent.
                    var vtok = context.EditToken.Parent as IFbParameterValueTokenViewModel;
                    if (vtok != null)
                    {
                        // A literal value has autocomplete off, so only the switch-on instruction
                        // is shown, and the method returns before any formatting.
                        if (vtok.IsValueLiteral)
                        {
                            context.HintText = "‘Auto-Complete’ is off. Ctrl-Q to switch ‘Auto-Complete’ on. Tab/Shift-Tab to navigate.";
                            return;
                        }

                        // The wording depends on this flag. With an item selected, the hint
                        // explains list movement. Otherwise it offers the list with the down-arrow
                        // key.
                        if (context.IsAcListItemSelected)
                        {
                            // {0} becomes the parameter display name, so a parameter shown as
                            // Start Date gives "Type a Start Date e.g., '12/31/2013'...". Hosts
                            // other than the command line also mention cell references and Ctrl+Q.
                            context.HintText = string.Format(
                                (context.HostingApp != HostingAppEnum.CommandLine) ?
                                "Type a {0} e.g., '12/31/2013'. ‘Auto-Complete’ is on. To reference a cell, click on the cell or Ctrl+Q to switch ‘Auto-Complete’ off. Tab/Shift-Tab to navigate."
                                :
                                "Type a {0} e.g., '12/31/2013'. Use \\u2193 or \\u2191 to move in the ‘Auto-Complete’ list. Tab/Shift-Tab to navigate.",                                
                                currentParameterDisplayName);
                            // The format strings carry the arrow escapes as literal backslash
                            // text, so Unescape runs on the formatted result.
                            context.HintText = context.HintText.Unescape();
                        }
                        else
                        {
                            context.HintText = string.Format(
                                (context.HostingApp != HostingAppEnum.CommandLine) ?
                                "Type a {0} e.g., '12/31/2013' or use \\u2193 to pick from the ‘Auto-Complete’ list.  To reference a cell, click on the cell or Ctrl+Q to switch ‘Auto-Complete’ off. Tab/Shift-Tab to navigate." :
                                "Type a {0} e.g., '12/31/2013' or use \\u2193 to pick from the ‘Auto-Complete’ list. Tab/Shift-Tab to navigate.",
                                currentParameterDisplayName);
                            context.HintText = context.HintText.Unescape();
                        }
                    }
                }
            }
        }
    }
}
