/*
 * Runs three Helper passes on the context in a fixed order: remove empty tokens and adjust the
 * selection, fix extra quotes in text parameter values, then adjust token states.
 */
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class AdjustTokenHierarchy : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("AdjustTokenHierarchy");

            Helper.RemoveEmptyTokensAndAdjustSelection(context);
            Helper.FixExtraQuotesInTextParameterValues(context);
            Helper.AdjustTokenStates(context);
        }
    }
}
