using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    /// <summary>
    /// Processor that puts a function id token into edit mode, falling back to the general token
    /// edit logic for any other selection.
    /// </summary>
    public class EditFunctionId : BaseUserActionProcessor
    {
        /// <summary>
        /// EditTokenValue
        /// </summary>
        [Dependency]
        public EditTokenValue EditTokenValue { get; set; }

        /// <summary>
        /// Update the context to go into "Edit FunctionId" mode.
        /// </summary>
        public override void UpdateContext(IUserActionContext context)
        {
            // Process.
            LogAndDebugWrite("EditFunctionId");

            IFbFunctionIdToken fbFunctionIdToken = context.SelectedToken as IFbFunctionIdToken;
            if (fbFunctionIdToken != null)
            {
                // Capture the current text before editing starts so a cancelled edit can restore
                // it.
                EditCancellation.Data = new EditCancellationData()
                {
                    Text = fbFunctionIdToken.Text
                };

                // Select the whole function id text.
                // Set the edit mode by calling DoEditToken().
                context.DoEditToken(fbFunctionIdToken);

                // Send a message to refresh the autocomplete.
                context.AutocompleteActions.Add(
                    new AutocompleteViewModelAction()
                    {
                        Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged,
                        Token = fbFunctionIdToken
                    });
            }
            else
            {
                Logger.GetLogger(this).Warn("EditFunctionId: Selected token is not a function id.");
                // Delegate rather than do nothing, so a non-function-id selection still enters
                // edit mode when a token kind is supported.
                EditTokenValue.UpdateContext(context);
            }
        }
    }
}
