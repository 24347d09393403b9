/*
 * Creates a sibling before the selected token by delegating to the injected InsertToken processor,
 * but only when a function id token or a text block token is selected. Afterwards it queues an
 * EditContextChanged autocomplete action for whatever EditToken the insert left in the context.
 * Any other selection, or none, does nothing.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using System;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class CreateAndEditPrecedingSibling : BaseUserActionProcessor
    {
        [Dependency]
        public InsertToken InsertToken { get; set; }

        public override void UpdateContext(Interfaces.IUserActionContext context)
        {
            LogAndDebugWrite("CreateAndEditPrecedingSibling(V30)");
            if (context.SelectedToken != null)
            {
                var functionToken = context.SelectedToken as IFbFunctionIdToken;
                var textToken = context.SelectedToken as IFbTextBlockToken;
                if (functionToken != null || textToken != null)
                {
                    InsertToken.UpdateContext(context);
                    context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged, Token = context.EditToken });
                }
            }
        }
    }
}
