/*
 * When the selected token is the current optional parameter, reads its IsUnassigned value and
 * discards it; the method queues no actions and changes no selection.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class SplitOrRejoin : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("SplitOrRejoin");

            if (context.SelectedToken == context.ParameterToken && context.ParameterToken.IsMandatory == false)
            {
                _ = context.ParameterToken.IsUnassigned;
            }
        }
    }
}
