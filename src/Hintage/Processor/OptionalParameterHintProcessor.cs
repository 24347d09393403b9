/*
 * Writes the hint for typing an override value into an optional parameter. It uses
 * context.ParameterToken, which GenerateHint may set from the selection before this runs.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class OptionalParameterHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("OptionalParameterHintProcessor");
            // If any check fails, HintText is left unchanged.
            if (context.FunctionToken != null && context.FunctionMetadata != null &&
                context.ParameterToken != null && !context.ParameterToken.IsMandatory)
            {
                // Only the parameter's first value is checked, and only for existence.
                var valueToken = context.ParameterToken.FirstValue;

                // Both an edit in progress and an existing first value are required. Otherwise the
                // error text is written.
                if (context.EditToken != null && valueToken != null)
                {
                    context.HintText = (context.HostingApp != HostingAppEnum.CommandLine) ?
                        "Type a value for the override, or click a cell. Press {key}<Tab>{0} to continue."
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
