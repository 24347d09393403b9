/*
 * Holds one value of a parameter as an ordered list of parts. The value parts (text, text blocks,
 * nested functions) come first and the override tokens come after them. ValueParts and Overrides
 * each replace only their own kind of part, which keeps that order. The string value and
 * HasContent look only at the value parts, so overrides never change the value's text. The value
 * reaches its parameter and function through the Parent chain, so those links must be set, for
 * example by BuildParentHierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// One value of a parameter. Only the values of a multi-value parameter are selectable on
    /// their own; otherwise moving stops on the parameter.
    /// </summary>
    public class FbParameterValueToken : FbPartsToken, IFbParameterValueToken
    {
        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbParameterValueToken); }
        }

        public override bool IsSelectable
        {
            // With no parent, or with a parent that is not a parameter, the value counts as
            // selectable.
            get { return Parameter?.IsSupportsMultiValue ?? true; }
        }

        public IEnumerable<IFbToken> ValueParts
        {
            // The result is a materialized list, so callers may change the parts while they walk
            // it.
            get { return this.Where(t => !(t is IFbParameterValueOverrideToken)).ToList(); }
            set
            {
                var parts = value.ToList();
                // The old value parts are removed first. The new ones are inserted from index 0 so
                // they stay ahead of the overrides.
                ValueParts.ToList().ForEach(t => Remove(t));
                for (int i = 0; i < parts.Count; i++)
                {
                    Insert(i, parts[i]);
                }
            }
        }

        public IEnumerable<IFbParameterValueOverrideToken> Overrides
        {
            get { return PartsOf<IFbParameterValueOverrideToken>(); }
            set
            {
                var overrides = value.ToList();
                PartsOf<IFbParameterValueOverrideToken>().ForEach(o => Remove(o));
                // New overrides are appended after the value parts.
                overrides.ForEach(Add);
            }
        }

        public IFbParameterToken Parameter
        {
            get { return Parent as IFbParameterToken; }
        }

        public IFbFunctionToken Function
        {
            get { return Parameter?.Function; }
        }

        public bool IsPlaceholderValue { get; set; }

        public FbUniverseFunctionEnum UniverseFunction { get; set; }

        public string FormatString { get; set; }

        public FieldDataTypeEnum FieldDataType { get; set; }

        public bool DoShowPrompt { get; set; }

        public bool HasContent
        {
            // A nested function counts even if its text is blank, while whitespace-only text does
            // not.
            get { return ValueParts.Any(t => t is IFbFunctionToken || !string.IsNullOrWhiteSpace(t.GetStringValue())); }
        }

        public override void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg)
        {
            dispatchee.Receive((IFbParameterValueToken)this, arg);
        }

        /// <summary>The value parts' text joined, nested functions as formula text.</summary>
        public override string GetStringValue()
        {
            // The parts are joined with no separator: text "a" followed by text block "b" gives
            // "ab".
            return string.Concat(ValueParts.Select(t => t.GetStringValue()));
        }

        public void BuildParentHierarchy(IFbParameterToken parameterToken)
        {
            Parent = parameterToken;
            SetParents();
        }

        public IFbTextToken GetFirstFbTextToken()
        {
            return ValueParts.OfType<IFbTextToken>().FirstOrDefault();
        }

        public void SetStringValue(string text)
        {
            // Reusing the first text token keeps its identifier and its flags. Every other value
            // part, nested functions included, is dropped, and the overrides stay because
            // ValueParts leaves them alone.
            var textToken = GetFirstFbTextToken() ?? new FbTextToken();
            ValueParts = new[] { textToken };
            textToken.Text = text;
        }

        public void UpdateOverrides(IEnumerable<OverrideInfo> overrides)
        {
            foreach (var info in overrides)
            {
                // Ids match ignoring case, and a matched token keeps its own spelling of the id.
                // When two entries share an id, the later one wins, because it finds the token the
                // earlier one added or updated.
                var existing = Overrides.FirstOrDefault(o => string.Equals(o.OverrideId, info.OverrideId, StringComparison.OrdinalIgnoreCase));
                // A blank value removes the matching override, and does nothing when there is no
                // match.
                if (string.IsNullOrWhiteSpace(info.OverrideValue))
                {
                    if (existing != null)
                    {
                        Remove(existing);
                    }
                    continue;
                }
                if (existing == null)
                {
                    Add(existing = new FbParameterValueOverrideToken { OverrideId = info.OverrideId });
                }
                existing.IsOverrideIdLiteral = info.IsOverrideIdLiteral;
                existing.OverrideValue = info.OverrideValue;
                existing.IsOverrideValueLiteral = info.IsOverrideValueLiteral;
            }
        }
    }
}
