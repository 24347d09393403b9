using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	/// <summary>
	/// Save function back to its target at enter.
	/// </summary>
	public class SaveFunctionToTarget : BaseUserActionProcessor
	{
		/// <summary>
		/// Save function based upon current token hierarchy.
		/// </summary>
		/// <param name="context"></param>
		public override void UpdateContext(IUserActionContext context)
		{
			// Process.
			LogAndDebugWrite("SaveFunctionToTarget");
			// The view model does the save; this step only queues the request.
			var saveVmAction = new FunctionBuilderViewModelAction()
			{
				Action = ViewModelActionEnum.SaveFunctionToTarget
			};
			context.ViewModelActions.Add(saveVmAction);
		}
	}
}
