using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// One value of a parameter: its value parts (text, text blocks, nested functions), then its
    /// overrides.
    /// </summary>
    public interface IFbParameterValueToken : IFbPartsToken<IFbToken>
    {
        /// <summary>The parts that are not overrides; setting replaces them.</summary>
        IEnumerable<IFbToken> ValueParts { get; set; }

        /// <summary>Setting replaces all overrides.</summary>
        IEnumerable<IFbParameterValueOverrideToken> Overrides { get; set; }

        IFbParameterToken Parameter { get; }

        IFbFunctionToken Function { get; }

        bool IsPlaceholderValue { get; set; }

        FbUniverseFunctionEnum UniverseFunction { get; set; }

        string FormatString { get; set; }

        FieldDataTypeEnum FieldDataType { get; set; }

        bool DoShowPrompt { get; set; }

        /// <summary>A nested function or some non-blank text.</summary>
        bool HasContent { get; }

        void BuildParentHierarchy(IFbParameterToken parameterToken);

        IFbTextToken GetFirstFbTextToken();

        /// <summary>Leaves one text part holding <paramref name="text"/>; overrides stay.</summary>
        void SetStringValue(string text);

        /// <summary>Sets, adds or (for a blank value) removes overrides by id.</summary>
        void UpdateOverrides(IEnumerable<OverrideInfo> overrides);
    }
}
