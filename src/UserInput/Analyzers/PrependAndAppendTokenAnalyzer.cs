/*
 * Decides which kind of token should be inserted before or after the token that a user action
 * starts from. Both methods first default the context's originating token to the selected token,
 * writing it back into the context. They then test their cases in a fixed order and return the
 * first one that matches: first a value of a multi-value parameter, then the pairing of functions
 * with text blocks. If no case applies, the result is None.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Analyzers
{
    public class PrependAndAppendTokenAnalyzer : IPrependAndAppendTokenAnalyzer
    {
        public PrependResultEnum AnalyzePrepend(IUserActionContext context)
        {
            // The assignment is stored on the context, so later readers of OriginatingToken see
            // the selected token when none was set.
            context.OriginatingToken = context.OriginatingToken ?? context.SelectedToken;

            // check ParameterToken which might not belongs to the prepend token. We need to detect and correct this
            var parameterValueToken = context.OriginatingToken as IFbParameterValueToken ?? context.OriginatingToken.Parent as IFbParameterValueToken;
            // Only a non-empty value qualifies, in a parameter that takes several values and
            // placeholders, and only if it is not the first value. For values [a, b, c], b at
            // index 1 gives PrependParameterValueToken, while a at index 0 falls through to the
            // later cases.
            if (parameterValueToken != null &&
                parameterValueToken.Parameter.IsSupportsMultiValue &&
                parameterValueToken.Parameter.IsSupportsPlaceholderValues &&
                parameterValueToken.HasContent &&
                ((IList<IFbToken>)parameterValueToken.Parameter).IndexOf(parameterValueToken) > 0)
            {
                return PrependResultEnum.PrependParameterValueToken;
            }

            // FunctionToken cases
            IFbFunctionToken functionToken = context.OriginatingToken as IFbFunctionToken;
            // When the originating token is not a function, a selected function id token stands in
            // for the function that owns it.
            if (functionToken == null)
            {
                var originatingFunctionIdToken = context.SelectedToken as IFbFunctionIdToken;
                if (originatingFunctionIdToken != null)
                {
                    functionToken = originatingFunctionIdToken.Function;
                }
            }

            if (functionToken != null)
            {
                var parent = functionToken.Parent as IFbPartsToken<IFbToken>;
                if (parent != null)
                {
                    // The left selectable peer decides the result. Anything that is not a text
                    // block means a text block should be prepended before the function. That
                    // includes no peer at all, since a null fails the type test.
                    IFbToken prependSibling = parent.GetSelectablePeerOf(functionToken, FbTokenDirectionEnum.Left);
                    var prependSiblingIsTextBlockToken = prependSibling is IFbTextBlockToken;
                    if (!prependSiblingIsTextBlockToken)
                    {
                        return PrependResultEnum.PrependTextBlockToken;
                    }
                }
            }

            // TextBlockToken cases
            IFbTextBlockToken textBlockToken = context.OriginatingToken as IFbTextBlockToken;
            // This mirrors the function case: a text block whose left selectable peer is not a
            // function, or which has no such peer, gets a function prepended.
            if (textBlockToken != null)
            {
                var parent = textBlockToken.Parent as IFbPartsToken<IFbToken>;
                if (parent != null)
                {
                    IFbToken prependSibling = parent.GetSelectablePeerOf(textBlockToken, FbTokenDirectionEnum.Left);
                    var prependSiblingIsFunctionToken = prependSibling is IFbFunctionToken;
                    if (!prependSiblingIsFunctionToken)
                    {
                        return PrependResultEnum.PrependFunctionToken;
                    }
                }
            }
            // Reached when no case matched, or when a function or text block already has the
            // complementary token type on its left.
            return PrependResultEnum.None;
        }



        public AppendResultEnum AnalyzeAppend(IUserActionContext context)
        {
            // Same defaulting as in AnalyzePrepend. The cases below mirror it towards the right,
            // but here text blocks are tested before functions.
            context.OriginatingToken = context.OriginatingToken ?? context.SelectedToken;

            // check ParameterToken which might not belongs to the append token. We need to detect and correct this
            var parameterValueToken = context.OriginatingToken as IFbParameterValueToken ?? context.OriginatingToken.Parent as IFbParameterValueToken;
            // Here the value must not be the last one. With values [a, b, c] and Count 3, a and b
            // qualify, while c at index 2 is not below 2 and falls through.
            if (parameterValueToken != null &&
                parameterValueToken.Parameter.IsSupportsMultiValue &&
                parameterValueToken.Parameter.IsSupportsPlaceholderValues &&
                parameterValueToken.HasContent &&
                ((IList<IFbToken>)parameterValueToken.Parameter).IndexOf(parameterValueToken) < parameterValueToken.Parameter.Count - 1)
            {
                return AppendResultEnum.AppendParameterValueToken;
            }

            // TextBlockToken cases
            IFbTextBlockToken textBlockToken = context.OriginatingToken as IFbTextBlockToken;
            // Only a text block with visible text asks for a function after it; a blank or
            // whitespace-only block skips to the function case.
            if (textBlockToken != null && !string.IsNullOrWhiteSpace(textBlockToken.Text))
            {
                var parent = textBlockToken.Parent as IFbPartsToken<IFbToken>;
                if (parent != null)
                {
                    IFbToken appendSibling = parent.GetSelectablePeerOf(textBlockToken, FbTokenDirectionEnum.Right);
                    var appendSiblingIsFunctionToken = appendSibling is IFbFunctionToken;
                    if (!appendSiblingIsFunctionToken)
                    {
                        return AppendResultEnum.AppendFunctionToken;
                    }
                }
            }

            // FunctionToken cases
            if (context.OriginatingToken != null)
            {
                // The function token comes from SeekUp on the originating token, rather than from
                // a direct cast as in AnalyzePrepend.
                IFbFunctionToken functionToken = context.OriginatingToken.SeekUp<IFbFunctionToken>();
                if (functionToken != null)
                {
                    var parent = functionToken.Parent as IFbPartsToken<IFbToken>;
                    if (parent != null)
                    {
                        // As on the left: a right peer that is not a text block, or no peer at
                        // all, means a text block should be appended after the function.
                        IFbToken appendSibling = parent.GetSelectablePeerOf(functionToken, FbTokenDirectionEnum.Right);
                        var appendSiblingIsTextBlockToken = appendSibling is IFbTextBlockToken;
                        if (!appendSiblingIsTextBlockToken)
                        {
                            return AppendResultEnum.AppendTextBlockToken;
                        }
                    }
                }
            }

            return AppendResultEnum.None;
        }
    }
}
