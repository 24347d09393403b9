/*
 * Lets the current action continue only when the context's function has a non-blank id whose
 * metadata is found and lists no parameters; in every other case it redirects to DoNothing through
 * SwitchActionTo.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ConditionalSwitchFromSaveFunctionId : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ConditionalSwitchFromSaveFunctionId");
            bool switchAction = false;
            IFunctionMetadata functionMetadata;

            if (context.FunctionToken != null && !string.IsNullOrWhiteSpace(context.FunctionToken.FunctionId))
            {
                // E.g. an id whose metadata has two parameters, or an id with no metadata found,
                // leaves switchAction false and so stops the action.
                if(Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out functionMetadata, false) && !functionMetadata.Parameters.Any()) {
                    switchAction = true;
                }
            }

            if (switchAction == false)
            {
                context.SwitchActionTo = (Events.UserActionData)context.UserActionData.Clone();
                context.SwitchActionTo.UserAction = UserActionEnum.DoNothing;
            }
        }
    }
}
