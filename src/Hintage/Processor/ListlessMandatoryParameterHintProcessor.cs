/*
 * Writes the autocomplete hint for a mandatory parameter while a value inside it is being edited.
 * It requires the parameter token itself to be selected, along with function and parameter
 * metadata. The wording depends only on whether the value is a literal and whether the host is the
 * command line.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class ListlessMandatoryParameterHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("ListlessMandatoryParameterHintProcessor");
            // A selected value token fails this cast, so the method does nothing in that case.
            var pidtok = context.SelectedToken as IFbParameterTokenViewModel;
            // If any check fails, HintText is left unchanged.
            if (context.FunctionToken != null && context.FunctionMetadata != null && context.ParameterMetadata != null &&
                pidtok != null &&
                !string.IsNullOrWhiteSpace(pidtok.ParameterId) &&
                !string.IsNullOrWhiteSpace(pidtok.DisplayName) &&
                pidtok.IsMandatory)
            {
                // The null-conditional operator makes vtok null when there is no edit token, so
                // the next check only needs vtok.
                var vtok = context.EditToken?.Parent as IFbParameterValueTokenViewModel;
                if (context.EditToken != null && vtok != null)
                {
                    // A literal value has autocomplete off, so the switch-on instruction is shown
                    // and the method returns.
                    if (vtok.IsValueLiteral)
                    {
                        context.HintText = "‘Auto-Complete’ is off. Ctrl-Q to switch ‘Auto-Complete’ on. Tab/Shift-Tab to navigate.";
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

                // This is reached when the guard passed but no value is being edited.
                context.HintText = "Error in OptionalParameterHintProcessor";
            }
        }
    }
}
