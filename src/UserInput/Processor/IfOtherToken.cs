using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	/// <summary>
	/// Processor that stops the pipeline on a second interaction with the OTHER token so its
	/// placeholder value can be edited in place.
	/// </summary>
	public class IfOtherToken : BaseUserActionProcessor
	{
		/// <summary>
		/// Allow for clicking on this token to reset its contents.
		/// </summary>
		public override void UpdateContext(IUserActionContext context)
		{
			LogAndDebugWrite("IfOtherToken");

            // Only a click on the selected token stops the pipeline here.
            if (context.UserActionData.UserAction == UserActionEnum.Click &&
                    context.OriginatingToken == context.SelectedToken )
			{
				// We clicked on the SELECTED token that is OTHER.  Stop the pipeline so we can interact with the
				// placeholder value.
                LogAndDebugWrite("  Click -- on Selected Token");
				// Ending here keeps later steps from reselecting or resetting the token the user
				// just clicked.
				context.StopPipeline();
			    return;
            }

            // Very important that we only let this choice through when the edit token is not null.
            if (context.UserActionData.UserAction == UserActionEnum.DoubleClick &&
                    context.OriginatingToken == context.EditToken)
            {
                // We clicked on the EDIT token that is OTHER.  Stop the pipeline so we can interact with the
                // placeholder value.
                LogAndDebugWrite("  DoubleClick -- on Edit Token");
                context.StopPipeline();
                return;
            }

        }
	}
}
