/*
 * Writes one fixed hint for free text typed outside any function, with no checks on the context.
 */
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class TextBlockHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("TextBlockHintProcessor");
            context.HintText =
                "Type text. Press {key}<Tab>{0} to continue.";
        }
    }
}
