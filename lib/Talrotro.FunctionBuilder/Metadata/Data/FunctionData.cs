using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Talrotro.FunctionBuilder.Model.Parsers.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Data
{
    /// <summary>
    /// A snapshot of a function being edited: its metadata, the values of its known parameters
    /// (keyed by their metadata), the parameter and text being edited, and the errors found.
    /// </summary>
    public class FunctionData : IFunctionData
    {
        public HostingAppEnum HostingApp { get; set; }

        public Guid UniqueIdentifier { get; set; }

        public IFunctionMetadata FunctionMetadata { get; set; }

        public IDictionary<IParameterMetadata, IParameterData> Parameters { get; } = new Dictionary<IParameterMetadata, IParameterData>();

        public IParameterMetadata CurrentParameter { get; set; }

        public string CurrentParameterValue { get; set; }

        /// <summary>Null when the function has no flavors.</summary>
        public FunctionFlavorEnum? FunctionFlavor { get; set; }

        /// <summary>Errors of the function as a whole; parameter errors are on the parameters.</summary>
        public List<MetadataError> Errors { get; } = new List<MetadataError>();

        /// <summary>The data of a function with one parameter holding one value, which is also the value being edited.</summary>
        public static FunctionData NewFrom(IFunctionMetadata metadata, IParameterMetadata parameterMetadata, string value)
        {
            var functionData = new FunctionData { FunctionMetadata = metadata, CurrentParameter = parameterMetadata, CurrentParameterValue = value };
            functionData.Parameters.Add(parameterMetadata, new ParameterData(new[] { new ParameterValueData { UniqueIdentifier = Guid.NewGuid(), StringValue = value } }));
            return functionData;
        }

        public IEnumerable<MetadataError> GetAllErrors()
        {
            return Errors.Concat(Parameters.Values.SelectMany(pd => pd.Errors));
        }

        /// <summary>The present parameter with that meaning; the security is the one served by the security provider.</summary>
        public IParameterMetadata GetParameterMetadata(ParameterSemanticsEnum semantics)
        {
            return Parameters.Keys.FirstOrDefault(pmd => semantics == ParameterSemanticsEnum.Security
                && pmd.AsyncValuesServiceProviderName == SetProviderServices.SecurityEntitySetProvider.ToString());
        }

        public IParameterValueData GetParameterValueData(Guid uniqueIdentifier)
        {
            return Parameters.Values.SelectMany(pd => pd.Values).FirstOrDefault(v => v.UniqueIdentifier == uniqueIdentifier);
        }
    }
}
