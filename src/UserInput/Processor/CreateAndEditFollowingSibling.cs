using System;
using System.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    /// <summary>
    /// Handles a move to the following sibling: either adds and edits a new parameter or value, or
    /// ends the function in a text block, then tells autocomplete the edit context changed.
    /// </summary>
    public class CreateAndEditFollowingSibling : BaseUserActionProcessor
    {
        public override void UpdateContext( IUserActionContext context )
        {
            LogAndDebugWrite( "CreateAndEditFollowingSibling(V30)" );

            var parameterValueToken = context.SelectedToken as IFbParameterValueToken;
            // An optional single-value parameter can hold only one value, so moving on from its
            // value means leaving the parameter rather than adding another value.
            if( parameterValueToken != null && !parameterValueToken.Parameter.IsMandatory && !parameterValueToken.Parameter.IsSupportsMultiValue )
            {
                context.SelectedToken = parameterValueToken.Parameter;
                // It was a literal value but not contentious, maybe it was an empty one.
                // If we only support one value, highlight the parameter, then edit it
                Helper.AddAndEditNextParameter(context);
                context.AutocompleteActions.Add(new AutocompleteViewModelAction()
                                                {
                                                    Action = AutocompleteViewModelActionEnum.EditContextChanged,
                                                    Token = context.EditToken
                                                });
            }
            else if( context.SelectedToken != null )
            {
                var functionIdToken = context.SelectedToken as IFbFunctionIdToken;
                if( context.SelectedToken is IFbParameterToken || functionIdToken != null )
                {
                    // we are on a function or parameter, create another parameter and edit it
                    Helper.AddAndEditNextParameter(context);
                }
                else if( parameterValueToken != null )
                {
                    // Only the last, empty value of a multi-value parameter counts as the end of
                    // the parameter; an empty value in the middle still gets a new value after it.
                    if( !parameterValueToken.HasContent && parameterValueToken.Parameter.IsSupportsMultiValue && parameterValueToken.Parameter.Values.Last() as IFbParameterValueToken == parameterValueToken )
                        // empty last value for a multi value token: treat it as same as end of token
                        Helper.AddAndEditNextParameter(context);
                    else
                        // not empty: add and edit a new parameter value
                        Helper.AddAndEditParameterValue(context);
                }

                // SelectedToken is read again here because the helper calls above may have moved
                // the selection.
                if( context.SelectedToken is IFbFunctionToken )
                {
                    // We selected the end of the function aka after the error function (last param)
                    // This is new code (March 2013) to ensure that we parse back the source, and
                    // we end the function in a text block
                    AppendToken.UpdateContext(context);
                }
                else
                {
                    var textBlockToken = context.SelectedToken as IFbTextBlockToken;
                    if( textBlockToken != null )
                    {
                        AppendToken.UpdateContext(context);
                        // Only edit the text block if appending left the selection on it; if the
                        // selection moved, the new token is already the focus.
                        if( context.SelectedToken == textBlockToken )
                            context.DoEditToken(textBlockToken);
                    }
                }
                context.AutocompleteActions.Add( new AutocompleteViewModelAction
                                                     {
                                                         Action = AutocompleteViewModelActionEnum.EditContextChanged,
                                                         Token = context.EditToken
                                                     });
            }

            // safety catch: if we selected an optional parameter, remember it so it does not get deleted
            // in case the user must immediately interrupt his entry
            var optionalParameterToken = context.SelectedToken as IFbParameterToken;
            // Checked after every branch, so it applies to whatever token the steps above left
            // selected.
            if( optionalParameterToken != null && !optionalParameterToken.IsMandatory )
                context.OptionalParameterId = optionalParameterToken.ParameterId;
        }

        #region Dependencies
        // dependency injection
        [Unity.Dependency]
        public AppendToken AppendToken { get; set; }
        #endregion
    }
}
