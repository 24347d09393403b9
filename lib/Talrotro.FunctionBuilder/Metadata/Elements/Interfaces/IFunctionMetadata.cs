using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Text;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Elements.Interfaces
{
    public interface IFunctionMetadata
    {
        string Id { get; }

        string DisplayName { get; }

        string ShortDescription { get; }

        string BbHelpId { get; }

        Dictionary<FunctionFlavorEnum, string> BbHelpIds { get; }

        /// <summary>Shown in the function lists; an overload that only the code picks is not.</summary>
        bool IsVisible { get; }

        /// <summary>Which list (common or other functions) shows the function in each hosting app.</summary>
        IEnumerable<Tuple<HostingAppEnum, UiListEnum>> FunctionListVisibilities { get; }

        /// <summary>Mandatory parameters in their positional order, then the optional ones.</summary>
        ParameterMetadataList Parameters { get; }

        string OptionalParameterProviderServiceName { get; }

        /// <summary>An IFunctionFlavorAnalyzer is registered under the base function id.</summary>
        bool IsSupportsFunctionFlavor { get; }

        string CustomFunctionMetadataFilterName { get; }

        /// <summary>The function this one is a variant of; the formula is written with that id unless DoKeepOverloadFunctionName.</summary>
        string OverloadsFunctionId { get; }

        bool DoKeepOverloadFunctionName { get; }

        BbFunctionFlagsEnum BbFunctionFlags { get; }

        string GetBaseFunctionId();

        /// <summary>The name of the service listing the overrides of the function's fields.</summary>
        string GetAsyncOverridesServiceProviderName();

        IEnumerable<IParameterMetadata> GetAbsentMandatoryParameters(IEnumerable<string> currentParameterIds);

        IEnumerable<IParameterMetadata> GetAbsentOptionalParameters(IEnumerable<string> currentParameterIds);

        /// <summary>The optional parameters that define this overload (those with an OverloadValue).</summary>
        IEnumerable<IParameterMetadata> GetOverloadedParameters();

        /// <summary>True when every mandatory parameter has a value.</summary>
        bool GetIsSaveEnabled(FunctionData functionData);

        /// <summary>Adds the optional parameters that can still be added, as seen for the flavor and by the filter.</summary>
        void GetOptionalParameterDisplayValues(List<KeyDescriptionTuple> displayValues, FunctionData functionData, FunctionFlavorEnum? functionFlavor, IFunctionMetadataCustomFilter functionMetadataCustomFilter);

        /// <summary>The call pattern, e.g. "BDH(Security, Fields, Start Date, End Date, ...)", with the selected part in bold.</summary>
        IEnumerable<TextRun> GetPrompt(bool isFunctionIdSelected, bool isParameterSelected, string parameterId);

        bool TryGetParameterMetadata(string parameterId, out IParameterMetadata parameterMetadata, bool useCache = false);

        /// <summary>True when the parameter's value is a copy of another parameter's value.</summary>
        bool TryGetValueIsLockedToOtherParameter(string parameterId, out IParameterMetadata lockingParameterMetadata);
    }
}
