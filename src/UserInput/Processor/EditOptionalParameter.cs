using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    /// <summary>
    /// Opens the id of an optional parameter for editing. Mandatory parameters, and values of
    /// mandatory parameters, are left alone.
    /// </summary>
    public class EditOptionalParameter : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("EditOptionalParameter");

            if (context.SelectedToken is IFbParameterToken paramToken
                && paramToken.IsMandatory == false)
            {
                // If this is a dynamically created optional parameter we set its type at this point
                // This is how we create optional static/field/info/modify parameters from autocomplete
                // invoked by the context menu
                if (string.IsNullOrWhiteSpace(paramToken.ParameterId)
                    && context.UserActionData.Freight is int freight)
                {
                    // The freight number picks the type of a new parameter that has no id yet: 1
                    // is Modify, 2 is Static, 3 is Normal.
                    switch (freight)
                    {
                        case 1:
                            paramToken.ParameterType = FbParameterTypeEnum.Modify;
                            break;
                        case 2:
                            paramToken.ParameterType = FbParameterTypeEnum.Static;
                            break;
                        case 3:
                            paramToken.ParameterType = FbParameterTypeEnum.Normal;
                            break;
                        // Any other number is logged and the edit is not opened at all.
                        default:
                            Logger.GetLogger(this).Error(string.Format("EditOptionalParameter: Bad option value ({0})", freight));
                            return;
                    }
                }

                // Open an existing-or-new optional parameter token for editing.
                EditParameterId(context, paramToken);
            }

            // Else if specially case of an existing parameter token, edit its pid later
            // for example under 'Save As' mode.
            else if (context.SelectedToken is IFbParameterValueToken valueToken
                && valueToken.Parameter.IsMandatory == false)
            {
                // A selected value of an optional parameter edits the id of the parameter that
                // owns it.
                EditParameterId(context, valueToken.Parameter);
            }
        }

        /// <summary>
        /// The current id is saved as the cancellation text, so a later CancelEdit can compare
        /// against it and put it back.
        /// </summary>
        private void EditParameterId(IUserActionContext context, IFbParameterToken parameterToken)
        {
            // Set the cancellation token.
            EditCancellation.Data = new EditCancellationData { Text = parameterToken.ParameterId
                                                             , ParameterId = parameterToken.ParameterId
                                                             };

            // Optional parameters don't show the prompt
            parameterToken.DoShowPrompt = false;

            // Then open the pid for editing.
            context.DoSelectToken(parameterToken.ParameterIdToken);
            // Selection happens before edit, so the edited token is also the selected one.
            context.DoEditToken(parameterToken.ParameterIdToken);

            // This call immediately edits the pid-name.
            context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.EditContextChanged, Token = parameterToken.ParameterIdToken });
        }
    }
}
