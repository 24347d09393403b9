/*
 * Writes the autocomplete hint for a mandatory securities parameter while one of its values is
 * being edited. It finds the value token from the selection or from the edit token's parent, then
 * takes the parameter token from that value's parent. The wording depends on whether the value is
 * a literal and whether the host is the command line.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class SecuritiesParameterHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("SecuritiesParameterHintProcessor");
            // A single-value parameter is selected itself while its value is edited.
            var vtok = context.SelectedToken as IFbParameterValueTokenViewModel ?? context.EditToken?.Parent as IFbParameterValueTokenViewModel;
            var parameterToken = context.SelectedToken as IFbParameterTokenViewModel;
            if (vtok != null)
            {
                // A found value token overrides the selection, so the checks below apply to the
                // value's own parent.
                parameterToken = vtok.Parent as IFbParameterTokenViewModel;
            }
            // If any check fails, HintText is left unchanged.
            if (context.FunctionToken != null && context.FunctionMetadata != null && context.ParameterMetadata != null &&
                parameterToken != null &&
                !string.IsNullOrWhiteSpace(parameterToken.ParameterId) &&
                !string.IsNullOrWhiteSpace(parameterToken.DisplayName) &&
                parameterToken.IsMandatory)
            {
                // The value token may come from the selection alone, so an edit token is also
                // required.
                if (context.EditToken != null && vtok != null)
                {
                    // A literal value has autocomplete off, so the switch-on instruction is shown
                    // and the method returns.
                    if (vtok.IsValueLiteral)
                    {
                        context.HintText =
                            "‘Auto-Complete’ is off. Ctrl-Q to switch ‘Auto-Complete’ on. Tab/Shift-Tab to navigate.";
                        return;
                    }

                    context.HintText =
                        ((context.HostingApp != HostingAppEnum.CommandLine)) ?
                        "‘Auto-Complete’ is on. To reference a cell, click on the cell or Ctrl+Q to switch ‘Auto-Complete’ off. Tab/Shift-Tab to navigate."  
                        :
                        "Use \\u2193 or \\u2191 to move in the ‘Auto-Complete’ list. Tab/Shift-Tab to navigate.";

                    context.HintText = context.HintText.Unescape();
                    return;
                }

                // This is reached when the guard passed but nothing is being edited.
                context.HintText = "Error in OptionalParameterHintProcessor";
            }
        }
    }
}
