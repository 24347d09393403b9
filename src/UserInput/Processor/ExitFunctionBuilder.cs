using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	/// <summary>
	/// Exit Function Builder.  Get this token hierarchy.
	/// </summary>
	public class ExitFunctionBuilder : BaseUserActionProcessor
	{
		/// <summary>
		/// Update the context for exit function builder.
		/// </summary>
		/// <param name="context"></param>
		public override void UpdateContext(IUserActionContext context)
		{
			// Process.
			LogAndDebugWrite("ExitFunctionBuilder");

            // Deselect.
		    context.DoSelectToken(null);

            // Unset the selected marker -- mostly for aesthetics.
            context.TokenHierarchy.UnmarkAll();

		    // The view model performs the exit; this step only deselects, unmarks and queues the
		    // request.
		    var exitVmAction = new FunctionBuilderViewModelAction()
		    {
                Action = ViewModelActionEnum.Exit
		    };
			context.ViewModelActions.Add(exitVmAction);
		}
	}
}
