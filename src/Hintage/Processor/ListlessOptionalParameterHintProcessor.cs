/*
 * Writes the autocomplete hint for an optional parameter while a value inside it is being edited.
 * The flow matches the mandatory variant, but no parameter metadata or parameter ID is required.
 * The wording depends on whether the value is a literal and whether the host is the command line.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class ListlessOptionalParameterHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("ListlessOptionalParameterHintProcessor");
            var pidtok = context.SelectedToken as IFbParameterTokenViewModel;
            // Only non-mandatory parameters pass this check. The parameter token must be the
            // selected token itself, not one of its values.
            if (context.FunctionToken != null && context.FunctionMetadata != null &&
                pidtok != null &&
                !pidtok.IsMandatory)
            {
                // The parent must be a value token. An edit token whose parent is something else
                // ends at the error text below.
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
