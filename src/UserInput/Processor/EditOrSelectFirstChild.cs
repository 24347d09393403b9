/*
 * Chooses between two injected processors for a step into the selected token. An optional
 * parameter is opened for editing through EditTokenValue, while mandatory parameters, every other
 * token and an empty selection go to SelectFirstChild.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class EditOrSelectFirstChild : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("EditOrSelectFirstChild");

            // SelectFirstChild is the default, so it also runs when nothing is selected.
            BaseUserActionProcessor editOrSelectUserActionProcessor = SelectFirstChild;
            if( context.SelectedToken != null )
            {
                var selectedParameterToken = context.SelectedToken as IFbParameterToken;
                if( selectedParameterToken != null && !selectedParameterToken.IsMandatory )
                    // For optional parameter, we edit (this give the user use the like menu)
                    editOrSelectUserActionProcessor = EditTokenValue;
            }
            // Exactly one of the two processors runs, with the same context.
            editOrSelectUserActionProcessor.UpdateContext(context);
        }

        #region Dependencies
        // dependency injection
        [Unity.Dependency]
        public SelectFirstChild SelectFirstChild { get; set; }

        // dependency injection
        [Unity.Dependency]
        public EditTokenValue EditTokenValue { get; set; }
        #endregion
    }
}
