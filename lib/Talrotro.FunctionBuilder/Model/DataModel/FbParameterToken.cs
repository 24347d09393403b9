/*
 * Holds one parameter of a function call as an ordered list of parts: an id token followed by
 * value tokens, with punctuation literals added later. The id and the values are always found by
 * type among the parts, not by position, so the getters keep working after parts are inserted or
 * removed. Setters for the id and the values add or replace parts, and the new parts are adopted.
 * UpdatePunctuation then rebuilds the parts into id, optional quotes, and values with separators,
 * reusing the existing literals. The flags and display properties are plain settings that the code
 * in this class reads only through IsMandatory, IsSupportsMultiValue and the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// A parameter of a function. A new one holds an empty parameter id token and no value.
    /// </summary>
    public class FbParameterToken : FbPartsToken, IFbParameterToken
    {
        public FbParameterToken()
        {
            // Every new parameter starts with an id token as its first part, so ParameterIdToken
            // and ParameterId work before any id is set.
            Add(new FbParameterIdToken());
        }

        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbParameterToken); }
        }

        public override bool IsSelectable
        {
            get { return true; }
        }

        public IFbParameterIdToken ParameterIdToken
        {
            get { return PartsOf<IFbParameterIdToken>().FirstOrDefault(); }
        }

        public string ParameterId
        {
            get { return ParameterIdToken?.Text; }
            set
            {
                // This branch only runs after the id token was removed. The new one goes back to
                // index 0 so that it stays ahead of the values.
                if (ParameterIdToken == null)
                {
                    Insert(0, new FbParameterIdToken());
                }
                ParameterIdToken.Text = value;
            }
        }

        public IEnumerable<IFbParameterValueToken> Values
        {
            get { return PartsOf<IFbParameterValueToken>(); }
            set
            {
                // The new values are read before the old ones are removed, so a lazy query over
                // this token's own parts is still evaluated in full. They are appended after the
                // remaining parts, and UpdatePunctuation orders them later.
                var values = value.ToList();
                PartsOf<IFbParameterValueToken>().ForEach(v => Remove(v));
                values.ForEach(Add);
            }
        }

        public IFbFunctionToken Function
        {
            get { return Parent as IFbFunctionToken; }
        }

        public FbParameterTypeEnum ParameterType { get; set; }

        public BbParameterDataTypeEnum BbParameterDataType { get; set; }

        public QuoteModeEnum QuoteMode { get; set; }

        public FunctionFlavorEnum[] FunctionFlavorVisibility { get; set; }

        public string DisplayName { get; set; }

        public string ValueDisplayName { get; set; }

        public string ValueLockedToOtherParameterId { get; set; }

        public bool IsMandatory { get; set; }

        public bool IsNoAutocomplete { get; set; }

        public bool IsSupportsNoValue { get; set; }

        public bool IsSupportsMultiValue { get; set; }

        public bool IsSupportsOverrides { get; set; }

        public bool IsSupportsPlaceholderValues { get; set; }

        public bool IsPerValueOverrides { get; set; }

        public bool IsFixedValue { get; set; }

        public bool IsNestingQuotes { get; set; }

        public bool HasOverrides { get; set; }

        public bool DoShowPrompt { get; set; }

        public bool DoShowParameterName { get; set; }

        public bool IsMultiValueParameter
        {
            // A single value never counts. Two values under IsSupportsMultiValue false also give
            // false.
            get { return IsSupportsMultiValue && Values.Count() > 1; }
        }

        public bool IsUnassigned
        {
            get { return string.IsNullOrWhiteSpace(ParameterId); }
        }

        public bool HasContent
        {
            // An optional parameter that has an id counts as content even with no values. A
            // mandatory one needs at least one value with content.
            get { return Values.Any(v => v.HasContent) || (!IsMandatory && !IsUnassigned); }
        }

        public override void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg)
        {
            // The cast picks the IFbParameterToken overload of Receive.
            dispatchee.Receive((IFbParameterToken)this, arg);
        }

        /// <summary>The values' text, comma separated.</summary>
        public override string GetStringValue()
        {
            return string.Join(",", Values.Select(v => v.GetStringValue()));
        }

        public void BuildParentHierarchy(IFbFunctionToken functionToken)
        {
            // Links this token to the function first, then SetParents relinks every descendant
            // down the tree.
            Parent = functionToken;
            SetParents();
        }

        public void DoEditValue()
        {
            // For a mandatory parameter this is the first value's first text token, and for an
            // optional one it is the id token. When that token is missing, nothing enters edit.
            var token = IsMandatory ? Values.FirstOrDefault()?.GetFirstFbTextToken() : ParameterIdToken;
            if (token != null)
            {
                token.IsEdit = true;
            }
        }

        public void GetValueFrom(IFbParameterToken otherParameterToken)
        {
            // Example: with three values here and two in the source, the third is removed and the
            // first two are overwritten. With one here and three in the source, the first is
            // overwritten and two are added. Only text and the literal flag are copied: a nested
            // function arrives as its formula text, and reused values keep their overrides.
            var sources = otherParameterToken.Values.ToList();
            Values.Skip(sources.Count).ToList().ForEach(v => Remove(v));
            for (int i = 0; i < sources.Count; i++)
            {
                // Values is read again on each pass, so values added by earlier passes are found.
                var value = Values.ElementAtOrDefault(i);
                if (value == null)
                {
                    Add(value = new FbParameterValueToken());
                }
                value.SetStringValue(sources[i].GetStringValue());
                value.IsValueLiteral = sources[i].IsValueLiteral;
            }
        }

        public void RemoveContentlessValues()
        {
            Values.Where(v => !v.HasContent).ToList().ForEach(v => Remove(v));
        }

        public void SetStringValue(string value)
        {
            var first = Values.FirstOrDefault();
            if (first == null)
            {
                Add(first = new FbParameterValueToken());
            }
            // The extra values are removed, leaving the first value (or a new empty one) to hold
            // the whole text.
            Values.Skip(1).ToList().ForEach(v => Remove(v));
            first.SetStringValue(value);
        }

        /// <summary>
        /// The parameter id, then the values with a separator between each two, in quotes when
        /// the values are written quoted: a list of several, or one value that is not literal.
        /// </summary>
        internal void UpdatePunctuation(FbLiteralTokenValueEnum separator)
        {
            var values = Values.ToList();
            // An empty value list is never quoted. One literal value is left bare, and one
            // non-literal value is quoted.
            bool isQuoted = IsMultiValueParameter || (values.Count == 1 && !values[0].IsValueLiteral);
            // Every part except the id and the old literals becomes an item in its current order.
            // The old literals are handed back to Punctuate for reuse.
            var parts = this.Where(t => t != ParameterIdToken && !(t is IFbLiteralToken)).ToList();
            Punctuate(ParameterIdToken, parts, isQuoted ? FbLiteralTokenValueEnum.LQuote : (FbLiteralTokenValueEnum?)null, separator, isQuoted ? FbLiteralTokenValueEnum.RQuote : (FbLiteralTokenValueEnum?)null);
        }
    }
}
