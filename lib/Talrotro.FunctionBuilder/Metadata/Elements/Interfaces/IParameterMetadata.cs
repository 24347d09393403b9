using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data;

namespace Talrotro.FunctionBuilder.Metadata.Elements.Interfaces
{
    public interface IParameterMetadata
    {
        IFunctionMetadata Parent { get; }

        string Id { get; }

        string DisplayName { get; }

        string ValueDisplayName { get; }

        string LongDescription { get; }

        string BbHelpId { get; }

        Dictionary<FunctionFlavorEnum, string> BbHelpIds { get; }

        bool IsMandatory { get; }

        /// <summary>0: the parameter takes no value; more than 1: several values.</summary>
        int MaxValueCount { get; }

        FbParameterTypeEnum FbParameterType { get; }

        BbParameterDataTypeEnum BbParameterDataType { get; }

        QuoteModeEnum QuoteMode { get; }

        string ValueFormatString { get; }

        bool NoAutocomplete { get; }

        bool IsSupportsPlaceholderValues { get; }

        /// <summary>The value is set by the builder (e.g. copied from another parameter), not typed.</summary>
        bool IsFixedValue { get; }

        /// <summary>The value a new token of this parameter starts with; marks the parameters defining an overload.</summary>
        string OverloadValue { get; }

        /// <summary>The flavors for which the parameter is offered; null for all.</summary>
        FunctionFlavorEnum[] FunctionFlavorVisibility { get; }

        bool MayHaveOverrides { get; }

        bool IsPerValueOverrides { get; }

        /// <summary>Named IHintProcessor; null for the generic one.</summary>
        string HintProcessorName { get; }

        /// <summary>Named BaseUserActionProcessor run on the parameter's tokens.</summary>
        string CustomTokenProcessorName { get; }

        /// <summary>Named IStandardSetProviderAsyncService giving the values; null when the values are listed here.</summary>
        string AsyncValuesServiceProviderName { get; }

        string AsyncOverridesServiceProviderName { get; }

        string OptionalParameterProviderServiceName { get; }

        /// <summary>Starts getting the values offered for the parameter (a GenericAsyncResult of tuples).</summary>
        IAsyncResult BeginGetDisplayValues(FunctionData functionData);

        List<KeyDescriptionTuple> EndGetDisplayValues(IAsyncResult asyncResult);

        /// <summary>The value data of the (unique identifier, text, is literal) of each value.</summary>
        List<ParameterValueData> GetParameterValueData(IEnumerable<Tuple<Guid, string, bool>> parameterValues);
    }
}
