/*
 * Moves editing to the token before the selection, and creates one when that is needed.
 * EditPrecedingSibling runs first. CreateAndEditPrecedingSibling adds a new preceding token only
 * if the token hierarchy still reports the same selected token afterwards.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class EditOrCreatePrecedingSibling : BaseUserActionProcessor
    {
        public override void UpdateContext( IUserActionContext context )
        {
            LogAndDebugWrite("EditOrCreatePrecedingSibling(V30)");

            if (context.SelectedToken != null)
            {
                var selectedToken = context.SelectedToken;
                EditPrecedingSibling.UpdateContext(context);
                // A reference comparison with the selection saved before the call is the only
                // signal that the first processor left the selection where it was.
                if (context.TokenHierarchy.GetSelectedFbToken() == selectedToken)
                {
                    // Current token didn't change, so maybe we can create new token
                    CreateAndEditPrecedingSibling.UpdateContext(context);
                }
            }
        }

        #region Dependencies
        // dependency injection
        [Unity.Dependency]
        public EditPrecedingSibling EditPrecedingSibling { get; set; }

        // dependency injection
        [Unity.Dependency]
        public CreateAndEditPrecedingSibling CreateAndEditPrecedingSibling { get; set; }
        #endregion
    }
}
