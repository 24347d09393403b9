/*
 * Writes the override-value hint for an optional parameter. Outside the command line, the hint
 * also tells the user that Ctrl-Q toggles quotes.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class OptionalParameterTogglableQuoteHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("OptionalParameterTogglableQuoteHintProcessor");
            // The parameter comes from context.ParameterToken. If any check fails, HintText is
            // left unchanged.
            if (context.FunctionToken != null && context.FunctionMetadata != null &&
                context.ParameterToken != null && !context.ParameterToken.IsMandatory)
            {
                var valueToken = context.ParameterToken.FirstValue;

                // Both an edit in progress and an existing first value are required. Otherwise the
                // error text is written.
                if (context.EditToken != null && valueToken != null)
                {
                    // Only the hint for hosts other than the command line mentions the Ctrl-Q
                    // quote toggle. The command-line wording omits it.
                    context.HintText =
                        (context.HostingApp != HostingAppEnum.CommandLine) ?
                        "Type a value for the override, or click a cell. Press {key}<Ctrl-Q>{0} to toggle quotes. Press {key}<Tab>{0} to continue." 
                        :
                        "Type a value for the override. Press {key}<Tab>{0} to continue.";
                }
                else
                {
                    context.HintText = "Error in OptionalParameterHintProcessor";
                }
            }
        }
    }
}
