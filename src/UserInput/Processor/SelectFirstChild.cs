using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	/// <summary>
	/// Select first child token.
	/// </summary>
	public class SelectFirstChild : BaseUserActionProcessor
	{
		/// <summary>
		/// Select the first selectable child of the selected token.
		/// </summary>
		public override void UpdateContext(IUserActionContext context)
		{
			// Process.
			LogAndDebugWrite("SelectFirstChild");

			if (null != context.SelectedToken)
			{
				// Moves the selection to the first selectable token below the current one; if
				// there is none, the selection stays as it is.
				IFbToken fbTokenNext = context.SelectedToken.GetSelectable(FbTokenDirectionEnum.Down);
				if (null != fbTokenNext)
				{
					context.DoSelectToken(fbTokenNext);
				}
			}
		}
	}
}
