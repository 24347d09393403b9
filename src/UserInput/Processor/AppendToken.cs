/*
 * Handles an append request by asking PrependAndAppendTokenAnalyzer which kind of append applies,
 * then inserting a new token right after the current one in its parent parts token: a function
 * after a text block, another value on a multi-value parameter, or an empty text block after the
 * function. Each successful insert selects and edits the new token and queues an
 * EditContextChanged autocomplete action so the view follows the new edit target. When a handled
 * kind's checks fail, the code throws an ApplicationException, while any other analyzer result
 * returns with nothing changed.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class AppendToken : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {           
            LogAndDebugWrite("AppendToken");
            // The analyzer's result picks the case; results other than the three handled ones go
            // to default and return silently.
            AppendResultEnum appendResult = PrependAndAppendTokenAnalyzer.AnalyzeAppend(context);
            switch(appendResult) {
                case AppendResultEnum.AppendFunctionToken:  // insert after function
                    IFbTextBlockToken selectedToken = context.SelectedToken as IFbTextBlockToken;
                    if (selectedToken != null) {
                        // ensure that the text block token is in a parts token
                        IFbPartsToken<IFbToken> partsToken;
                        partsToken = selectedToken.Parent as IFbPartsToken<IFbToken>;
                        if (partsToken != null) {
                            // in no text block , a parameter or function follows, so insert a new one
                            // verify that the following token are not function tokens                        
                            IFbToken nextToken = partsToken.GetSelectablePeerOf(selectedToken, FbTokenDirectionEnum.Next);
                            // Inserting happens only when the selected text block is the last
                            // selectable peer or is followed by something other than a text block;
                            // otherwise control breaks out and reaches the exception at the end.
                            if (nextToken == null || !(nextToken is IFbTextBlockToken)) {
                                int tokenPosition = partsToken.IndexOf(selectedToken);
                                FbFunctionToken fnToken = new FbFunctionToken {
                                    Parent = partsToken,
                                    UniqueIdentifier = Guid.NewGuid()
                                };
                                // Index plus one places the function directly after the selected
                                // block, e.g. a block at index 2 puts the function at index 3 and
                                // shifts later peers up by one.
                                partsToken.Insert(tokenPosition+1, fnToken);
                                // The function id token is both selected and edited so typing goes
                                // into the new function's name.
                                context.DoSelectToken(fnToken.FunctionIdToken);
                                context.DoEditToken(fnToken.FunctionIdToken);
                                context.AutocompleteActions.Add(new AutocompleteViewModelAction {
                                    Action = AutocompleteViewModelActionEnum.EditContextChanged,
                                    Token = fnToken
                                });
                                return;
                            }
                        }
                    }

                break;
                case AppendResultEnum.AppendParameterValueToken:    // insert parameter value
                    IFbParameterValueToken paramToken = context.SelectedToken as IFbParameterValueToken;
                    // Only a parameter that accepts several values and placeholder values gets a
                    // new value; any other parameter breaks to the exception.
                    if (paramToken != null && paramToken.Parameter.IsSupportsMultiValue && paramToken.Parameter.IsSupportsPlaceholderValues)
                    {
                        IFbParameterValueToken newValueToken;
                        Helper.InsertOrAppendAndSelectParameterValue(context, false, out newValueToken);
                        // The helper's out value can be null, so editing is guarded, yet the
                        // autocomplete action below is still queued, with that null token.
                        if (newValueToken != null)
                        {
                            context.DoEditToken(newValueToken.GetFirstFbTextToken());
                        }
                        context.AutocompleteActions.Add(new AutocompleteViewModelAction {
                            Action = AutocompleteViewModelActionEnum.EditContextChanged,
                            Token = newValueToken
                        });
                        return;
                    }                    
                break;
                case AppendResultEnum.AppendTextBlockToken:     // append text block token after function, parameter, or parameter value
                    // Here the anchor is the context's function token rather than the selected
                    // token, so the text block lands after the whole function within the
                    // function's parent.
                    IFbPartsToken<IFbToken> partsOwner = context.FunctionToken.Parent as IFbPartsToken<IFbToken>;
                    if (partsOwner != null)
                    {
                        IFbToken nextToken = partsOwner.GetSelectablePeerOf(context.FunctionToken, FbTokenDirectionEnum.Next);
                        if (nextToken == null || !(nextToken is IFbTextBlockToken))
                        {
                            int tokenPosition = partsOwner.IndexOf(context.FunctionToken);
                            // The block starts empty and is then selected and edited, giving the
                            // user a blank place to type.
                            FbTextBlockToken textBlockToken = new FbTextBlockToken { Text = string.Empty };
                            textBlockToken.Parent = partsOwner;
                            textBlockToken.UniqueIdentifier = Guid.NewGuid();
                            partsOwner.Insert(tokenPosition + 1, textBlockToken);
                            context.DoSelectToken(textBlockToken);
                            context.DoEditToken(textBlockToken);
                            context.AutocompleteActions.Add(new AutocompleteViewModelAction {
                                Action = AutocompleteViewModelActionEnum.EditContextChanged,
                                Token = textBlockToken
                            });
                            return;
                        }
                    }
                    break;
                default:
                    return;
            }
            
            // Reached only when a handled case's checks fail, since every successful branch and
            // the default case return first.
            throw new ApplicationException($"Error in {nameof(AppendToken)} for {nameof(appendResult)}={appendResult}");
        }


    }
}
