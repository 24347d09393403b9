/*
 * Writes the fixed hint for typing a function name. It does this only when the selected token is
 * the function ID, and otherwise writes an error text.
 */
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class FunctionIdHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("FunctionIdHintProcessor");
            if (context.SelectedToken is IFbFunctionIdTokenViewModel)
            {
                var parameterToken = context.FunctionToken == null ? 
                    null : 
                    context.FunctionToken.ParameterTokens.FirstOrDefault();

                var functionId = (parameterToken != null) ? parameterToken.ParameterId : null;
                // string.Format has no arguments here. It only turns the doubled braces into
                // single ones, so the result contains {key}<Tab>{0} literally, the same markup the
                // other processors write directly.
                context.HintText = string.Format("Type a function name eg., 'BDP', 'BDH'. Press {{key}}<Tab>{{0}} to continue.").Unescape();
            }
            else
            {
                context.HintText = "Error in FunctionIdHintProcessor";
            }
        }
    }
}
