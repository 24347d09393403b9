/*
 * Selects the token the action came from without starting an edit. A parameter id token is
 * replaced by its parameter, so the whole parameter is selected.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	public class SelectOriginatingToken : BaseUserActionProcessor
	{
		public override void UpdateContext(IUserActionContext context)
		{
			LogAndDebugWrite("SelectOriginatingToken");
            if (context.OriginatingToken is IFbParameterIdToken pit)
            {
                context.DoSelectToken(pit.Parameter);
            }
            else
			{
                context.DoSelectToken(context.OriginatingToken);
			}
		}
	}
}
