using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// A parameter: its id token, then its value tokens (plus punctuation).
    /// </summary>
    public interface IFbParameterToken : IFbPartsToken<IFbToken>
    {
        IFbParameterIdToken ParameterIdToken { get; }

        /// <summary>The text of the parameter id token.</summary>
        string ParameterId { get; set; }

        /// <summary>Setting replaces all values.</summary>
        IEnumerable<IFbParameterValueToken> Values { get; set; }

        IFbFunctionToken Function { get; }

        FbParameterTypeEnum ParameterType { get; set; }

        BbParameterDataTypeEnum BbParameterDataType { get; set; }

        QuoteModeEnum QuoteMode { get; set; }

        FunctionFlavorEnum[] FunctionFlavorVisibility { get; set; }

        string DisplayName { get; set; }

        string ValueDisplayName { get; set; }

        string ValueLockedToOtherParameterId { get; set; }

        bool IsMandatory { get; set; }

        bool IsNoAutocomplete { get; set; }

        bool IsSupportsNoValue { get; set; }

        bool IsSupportsMultiValue { get; set; }

        bool IsSupportsOverrides { get; set; }

        bool IsSupportsPlaceholderValues { get; set; }

        bool IsPerValueOverrides { get; set; }

        bool IsFixedValue { get; set; }

        bool IsNestingQuotes { get; set; }

        bool HasOverrides { get; set; }

        bool DoShowPrompt { get; set; }

        bool DoShowParameterName { get; set; }

        /// <summary>Supports several values and has more than one.</summary>
        bool IsMultiValueParameter { get; }

        /// <summary>Has no parameter id yet.</summary>
        bool IsUnassigned { get; }

        /// <summary>A value has content, or an optional parameter has its id.</summary>
        bool HasContent { get; }

        void BuildParentHierarchy(IFbFunctionToken functionToken);

        /// <summary>Puts the first value's text (the id of an optional parameter) into edit.</summary>
        void DoEditValue();

        /// <summary>Copies the values of the parameter this one is locked to.</summary>
        void GetValueFrom(IFbParameterToken otherParameterToken);

        void RemoveContentlessValues();

        /// <summary>Leaves one value holding <paramref name="value"/>.</summary>
        void SetStringValue(string value);
    }
}
