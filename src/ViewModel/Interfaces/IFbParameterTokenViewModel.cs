using Talrotro.FunctionBuilder.Common.Enumerations;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Parameter token; its Parts hold the id and the value tokens.
    /// </summary>
    public interface IFbParameterTokenViewModel : IFbPartsTokenViewModel
    {
        // properties cloned/ copied from parameter metadata
        string ParameterId { get; set; }

        /// <summary>
        /// Read-only, so the id token is part of the structure.
        /// </summary>
        IFbParameterIdTokenViewModel ParameterIdToken { get; }          // version of FbLiteralToken holding Parameter Id

        /// <summary>
        /// Read before metadata refresh, it has its default value.
        /// </summary>
        FbParameterTypeEnum ParameterType { get; set; }                 // initialized by RefreshSdataFrommetadata only

        /// <summary>
        /// Name shown for the parameter.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Label shown for the parameter's values.
        /// </summary>
        string ValueDisplayName { get; set; }

        /// <summary>
        /// May hold non-value tokens; these are the tokens that are neither the id nor the
        /// overrides.
        /// </summary>
        IEnumerable<IFbTokenViewModel> ValueTokens { get; set; }            // initialized by RefreshSdataFrommetadata only

        // Note: this might hold the PlaceholderValue if present
        IFbParameterValueTokenViewModel FirstValue { get; set; }

        /// <summary>
        /// Stays false until metadata refresh sets it.
        /// </summary>
        bool IsMandatory { get; set; }          // from propert set from parameterMetadata - initialized by RefreshSdataFrommetadata only

        // set from parameterMetadata

        BbParameterDataTypeEnum BbParameterDataType { get; set; }

        /// <summary>
        /// When false, at most one value token is expected.
        /// </summary>
        bool IsSupportsMultiValue { get; set; }

        /// <summary>
        /// When true, the parameter may be left without a value.
        /// </summary>
        bool IsSupportsNoValue { get; set; }

        /// <summary>
        /// Whether overrides may be added to this parameter.
        /// </summary>
        bool IsSupportsOverrides { get; set; }

        /// <summary>
        /// How values are quoted when the formula is written out.
        /// </summary>
        QuoteModeEnum QuoteMode { get; set; }

        // set on initialization - property on tokens for ui binding
        bool IsSupportsPlaceholderValues { get; set; }

        /// <summary>
        /// When true, overrides belong to each value and not to the parameter.
        /// </summary>
        bool IsPerValueOverrides { get; set; }

        /// <summary>
        /// True once at least one override exists.
        /// </summary>
        bool HasOverrides { get; set; }

        /// <summary>
        /// Whether the prompt text is shown.
        /// </summary>
        bool DoShowPrompt { get; set; }

        /// <summary>
        /// Whether the parameter name is shown next to the values.
        /// </summary>
        bool DoShowParameterName { get; set; }

        /// <summary>
        /// When true, the value is fixed and should not be edited.
        /// </summary>
        bool IsFixedValue { get; set; }

        /// <summary>
        /// Function flavors for which the parameter is shown.
        /// </summary>
        FunctionFlavorEnum[] FunctionFlavorVisibility { get; set; }

        // Populated by IUserActionProcessorHelper.SetInterlockedParameterValues.  Used for 'AutoComplete' generally excluding the currently parameter from suggestions that would violate the interlock
        string ValueLockedToOtherParameterId { get; set; }
    }
}
