/*
 * Writes the hint for typing the name of an optional parameter. The text depends only on whether
 * the host is the command line.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class OptionalParameterIdHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("OptionalParameterIdHintProcessor");
            // The parameter comes from context.ParameterToken, not from the selection.
            if (context.FunctionToken != null && context.FunctionMetadata != null &&
                context.ParameterToken != null && !context.ParameterToken.IsMandatory)
            {
                // There is no else branch. Without an edit token, or when the guard fails,
                // HintText keeps its previous value.
                if (context.EditToken != null)
                {
                    context.HintText = (context.HostingApp != HostingAppEnum.CommandLine) ?
                        "Type an overide, or click a cell. Press {key}<Tab>{0} to continue."
                        :
                        "Type an override. Press {key}<Tab>{0} to continue.";
                }
            }
        }
    }
}
