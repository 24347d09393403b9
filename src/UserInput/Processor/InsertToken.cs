/*
 * Inserts a new token in front of the current position, with the kind chosen by the prepend
 * analysis. That is a function before a selected text block, a parameter value before a selected
 * value, or a text block before the current function. Each successful insertion selects and edits
 * the new token and queues an EditContextChanged autocomplete action before returning. A result
 * whose own preconditions fail falls through to an exception, while any result without a case
 * returns with no change.
 */
using System;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class InsertToken : BaseUserActionProcessor
    {
        public override void UpdateContext( IUserActionContext context )
        {
            LogAndDebugWrite("InsertToken");

            var prependResult = PrependAndAppendTokenAnalyzer.AnalyzePrepend(context);
            // Every handled case ends in return on success; break is reached only when the case
            // cannot be carried out.
            switch (prependResult)
            {
                case PrependResultEnum.PrependFunctionToken:
                    var textBlockToken = context.SelectedToken as IFbTextBlockToken;
                    if (textBlockToken != null)
                    {
                        var textBlockParentToken = textBlockToken.Parent as IFbPartsToken<IFbToken>;
                        if (textBlockParentToken != null)
                        {
                            // Inserting at the text block's own index puts the new function before
                            // it: with the text block at index 2, the function takes index 2 and
                            // the text block moves to 3.
                            var textBlockChildIndex = textBlockParentToken.IndexOf( textBlockToken );
                            var functionToken = new FbFunctionToken {Parent = textBlockParentToken, UniqueIdentifier = Guid.NewGuid()};
                            textBlockParentToken.Insert(textBlockChildIndex, functionToken);
                            // Selection and editing go to the new function's id token rather than
                            // to the function itself.
                            context.DoSelectToken(functionToken.FunctionIdToken);
                            context.DoEditToken( functionToken.FunctionIdToken );
                            context.AutocompleteActions.Add(new AutocompleteViewModelAction
                                                                {
                                                                    Action = AutocompleteViewModelActionEnum.EditContextChanged,
                                                                    Token = functionToken
                                                                });
                            return;
                        }
                    }
                    break;
                case PrependResultEnum.PrependParameterValueToken:
                    var parameterValueToken = context.SelectedToken as IFbParameterValueToken;
                    // A value may be prepended only on a parameter that takes several values and
                    // accepts placeholder values.
                    if (parameterValueToken != null &&
                        parameterValueToken.Parameter.IsSupportsMultiValue &&
                        parameterValueToken.Parameter.IsSupportsPlaceholderValues)
                    {
                        IFbParameterValueToken insertedParameterValueToken;
                        Helper.InsertOrAppendAndSelectParameterValue(context, true, out insertedParameterValueToken);
                        // No edit is started when the helper inserted nothing.
                        if (insertedParameterValueToken != null)
                            context.DoEditToken(insertedParameterValueToken.GetFirstFbTextToken());
                        // in order to edit the new blank text, see explanation in APPEND_PARAMETER_VALUE_TOKEN
                        context.AutocompleteActions.Add(new AutocompleteViewModelAction
                                                            {
                                                                Action = AutocompleteViewModelActionEnum.EditContextChanged,
                                                                Token = insertedParameterValueToken
                                                            });
                        return;
                    }
                    break;
                case PrependResultEnum.PrependTextBlockToken:
                    // This case expects context.FunctionToken to be set, and its parent must hold
                    // parts for the insertion to happen.
                    var parentToken = context.FunctionToken.Parent as IFbPartsToken<IFbToken>;
                    if (parentToken != null)
                    {
                        var functionChildIndex = parentToken.IndexOf(context.FunctionToken);
                        var insertTextBlockToken = new FbTextBlockToken { Text = string.Empty, Parent = parentToken, UniqueIdentifier = Guid.NewGuid()};
                        // The edit-cancellation data is set to empty text before the new empty
                        // block is inserted and edited.
                        EditCancellation.Data = new EditCancellationData {Text = string.Empty};
                        // The same index rule applies as above: the text block lands directly
                        // before the function.
                        parentToken.Insert( functionChildIndex, insertTextBlockToken );
                        context.DoSelectToken( insertTextBlockToken );
                        context.DoEditToken( insertTextBlockToken );
                        context.AutocompleteActions.Add(new AutocompleteViewModelAction
                                                            {
                                                                Action = AutocompleteViewModelActionEnum.EditContextChanged,
                                                                Token = insertTextBlockToken
                                                            });
                        return;
                    }
                    break;
                // Results with no case here, None among them, leave the tokens unchanged.
                default:
                    return;
            }

            // The message names the prepend result whose case could not be completed.
            throw new ApplicationException( string.Format( "Error in InsertToken for prependResult={0}", prependResult ));
        }
    }
}
