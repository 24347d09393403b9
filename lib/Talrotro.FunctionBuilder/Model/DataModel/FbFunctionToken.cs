/*
 * A function call token whose parts are the function id token, the parameter tokens, the blob
 * tokens and the literal tokens that UpdatePunctuation places between them. The setters keep the
 * parameters right after the id token and the blobs at the end, and new parameters go before the
 * first unassigned one. GetStringValue writes the call as formula text for nesting, and
 * UpdateOverrides brings the optional parameters into line with a list of override id and value
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// A function call. A new one holds an empty function id token.
    /// </summary>
    public class FbFunctionToken : FbPartsToken, IFbFunctionToken
    {
        /// <summary>
        /// Every new call starts with an id token, so FunctionIdToken is null only after that token
        /// has been removed.
        /// </summary>
        public FbFunctionToken()
        {
            Add(new FbFunctionIdToken());
        }

        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbFunctionToken); }
        }

        public override bool IsSelectable
        {
            get { return true; }
        }

        public IFbFunctionIdToken FunctionIdToken
        {
            get { return PartsOf<IFbFunctionIdToken>().FirstOrDefault(); }
        }

        public string FunctionId
        {
            get { return FunctionIdToken?.Text; }
            set
            {
                // A removed id token is recreated at the front, keeping the function name the
                // first part.
                if (FunctionIdToken == null)
                {
                    Insert(0, new FbFunctionIdToken());
                }
                FunctionIdToken.Text = value;
            }
        }

        public string OverloadedFunctionId { get; set; }

        public string OverloadedFunctionIdOrFunctionId
        {
            // An overload id that is empty or only whitespace falls back to the function id.
            get { return string.IsNullOrWhiteSpace(OverloadedFunctionId) ? FunctionId : OverloadedFunctionId; }
        }

        public BbFunctionFlagsEnum BbFunctionFlags { get; set; }

        public bool IsOrContainsSelection { get; set; }

        public IEnumerable<IFbParameterToken> Parameters
        {
            get { return PartsOf<IFbParameterToken>(); }
            set
            {
                // The new list is copied first, so a sequence built from this token's own parts is
                // not read while those parts are removed.
                var parameters = value.ToList();
                PartsOf<IFbParameterToken>().ForEach(p => Remove(p));
                // The parameters are inserted one after another right after the id token, keeping
                // their given order ahead of any blobs.
                int index = IndexOf(FunctionIdToken) + 1;
                parameters.ForEach(p => Insert(index++, p));
            }
        }

        public List<IFbBlobToken> Blobs
        {
            get { return PartsOf<IFbBlobToken>(); }
            set
            {
                // The old blobs are removed and the new ones appended, so blobs always end the
                // parts.
                var blobs = value.ToList();
                PartsOf<IFbBlobToken>().ForEach(b => Remove(b));
                blobs.ForEach(Add);
            }
        }

        public override void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg)
        {
            dispatchee.Receive((IFbFunctionToken)this, arg);
        }

        /// <summary>
        /// The call as formula text, for a function nested in a parameter value: mandatory values
        /// by position, then optional id and value pairs, then blobs.
        /// </summary>
        public override string GetStringValue()
        {
            // Unassigned parameters are skipped; a mandatory one gives its value text only, an
            // optional one its id and then its value; e.g. id F, mandatory value Sec and optional
            // Per with value M, none literal, give F("Sec", "Per", "M").
            var arguments = Parameters.Where(p => !p.IsUnassigned).SelectMany(p => p.IsMandatory
                    ? new[] { ValueText(p) }
                    : new[] { Quote(p.ParameterId, p.ParameterIdToken.IsValueLiteral), ValueText(p) })
                .Concat(Blobs.Select(b => Quote(b.Text, b.IsValueLiteral)));
            return $"{FunctionId}({string.Join(", ", arguments)})";
        }

        public void BuildParentHierarchy(IFbTokenHierarchy tokenHierarchy)
        {
            // A nested function stays in the value that holds it.
            if (Parent == null || tokenHierarchy.Contains(this))
            {
                // The token is moved to the hierarchy only when it has no parent or is already one
                // of its parts, so a function nested in a parameter value keeps that value as its
                // parent.
                Parent = tokenHierarchy;
            }
            SetParents();
        }

        public IFbParameterToken CreateParameterToken()
        {
            return new FbParameterToken();
        }

        public void InsertNewParameter(IFbParameterToken parameterToken)
        {
            // The new token takes the place of the first unassigned placeholder, which moves after
            // it; otherwise it goes after the last parameter, or after the id token when there are
            // none, keeping blobs last.
            var placeholder = Parameters.FirstOrDefault(p => p.IsUnassigned);
            Insert(placeholder != null ? IndexOf(placeholder) : IndexOf((IFbToken)Parameters.LastOrDefault() ?? FunctionIdToken) + 1, parameterToken);
        }

        public void InsertParameterAtIndex(IFbParameterToken parameterToken, int insertIndex)
        {
            // insertIndex counts parameters only, not all parts; an index past the last parameter
            // falls back to InsertNewParameter.
            var following = Parameters.ElementAtOrDefault(insertIndex);
            if (following == null)
            {
                InsertNewParameter(parameterToken);
            }
            else
            {
                Insert(IndexOf(following), parameterToken);
            }
        }

        public void SetShowParameterPrompts()
        {
            foreach (var parameter in Parameters)
            {
                // Only a mandatory parameter without content shows its prompt, and each of its
                // values takes the same flag.
                parameter.DoShowPrompt = parameter.IsMandatory && !parameter.HasContent;
                parameter.Values.ToList().ForEach(v => v.DoShowPrompt = parameter.DoShowPrompt);
            }
        }

        public void UpdateOverrides(IEnumerable<OverrideInfo> overrides)
        {
            foreach (var info in overrides)
            {
                // Optional parameters are matched by id without regard to case; a mandatory
                // parameter with the same id is never changed or removed.
                var parameter = Parameters.FirstOrDefault(p => !p.IsMandatory && string.Equals(p.ParameterId, info.OverrideId, StringComparison.OrdinalIgnoreCase));
                // An empty or whitespace value removes the matching override and adds nothing.
                if (string.IsNullOrWhiteSpace(info.OverrideValue))
                {
                    if (parameter != null)
                    {
                        Remove(parameter);
                    }
                    continue;
                }
                if (parameter == null)
                {
                    // A missing override is created as an Override parameter that shows its name.
                    parameter = new FbParameterToken { ParameterId = info.OverrideId, ParameterType = FbParameterTypeEnum.Override, DoShowParameterName = true };
                    InsertNewParameter(parameter);
                }
                parameter.ParameterIdToken.IsValueLiteral = info.IsOverrideIdLiteral;
                // The literal flag of the first value is set after SetStringValue, so it applies
                // to the value that call leaves.
                parameter.SetStringValue(info.OverrideValue);
                parameter.Values.First().IsValueLiteral = info.IsOverrideValueLiteral;
            }
        }

        /// <summary>
        /// The function id, "(", the parameters and blobs with a separator between each two, ")";
        /// no parentheses while the function has no id.
        /// </summary>
        internal void UpdatePunctuation()
        {
            // The SP flag only changes the separator between values inside a parameter; parts of
            // the call are always separated by commas.
            var separator = BbFunctionFlags.HasFlag(BbFunctionFlagsEnum.SP) ? FbLiteralTokenValueEnum.Divider : FbLiteralTokenValueEnum.Comma;
            Parameters.OfType<FbParameterToken>().ToList().ForEach(p => p.UpdatePunctuation(separator));

            bool hasId = !string.IsNullOrWhiteSpace(FunctionId);
            // Existing literal tokens are left out of the arguments, so old punctuation is not
            // counted as an argument when the punctuation is laid out again.
            var arguments = this.Where(t => t != FunctionIdToken && !(t is IFbLiteralToken)).ToList();
            Punctuate(FunctionIdToken, arguments, hasId ? FbLiteralTokenValueEnum.LParen : (FbLiteralTokenValueEnum?)null, FbLiteralTokenValueEnum.Comma, hasId ? FbLiteralTokenValueEnum.RParen : (FbLiteralTokenValueEnum?)null);
        }

        private static string ValueText(IFbParameterToken parameter)
        {
            var values = parameter.Values.ToList();
            // Values of a multi-value parameter are joined and quoted as one string, e.g. A and B
            // give "A, B"; otherwise each value is quoted by its own flag, e.g. literal A and
            // non-literal B give A, "B".
            return parameter.IsMultiValueParameter
                ? Quote(string.Join(", ", values.Select(v => v.GetStringValue())), false)
                : string.Join(", ", values.Select(v => Quote(v.GetStringValue(), v.IsValueLiteral)));
        }

        private static string Quote(string text, bool isLiteral)
        {
            // Literal text is written as it is; any other text is put in double quotes.
            return isLiteral ? text : $"\"{text}\"";
        }
    }
}
