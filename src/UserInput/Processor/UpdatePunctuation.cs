/*
 * Asks the token hierarchy to refresh its punctuation, but only when a hierarchy and function
 * token exist and the non-blank function ID has metadata; otherwise punctuation is left as it was.
 */
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class UpdatePunctuation : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("UpdatePunctuation");
            if (context.TokenHierarchy != null && context.FunctionToken != null && !string.IsNullOrWhiteSpace(context.FunctionToken.FunctionId) && Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out var func, false))
            {
                context.TokenHierarchy.UpdatePunctuation();
            }
        }
    }
}
