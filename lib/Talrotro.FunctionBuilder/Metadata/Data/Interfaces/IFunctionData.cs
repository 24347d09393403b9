using System.Collections.Generic;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Data.Interfaces
{
    /// <summary>A function as the metadata and the value services see it: its parameters and the value being typed.</summary>
    public interface IFunctionData
    {
        IFunctionMetadata FunctionMetadata { get; }

        IDictionary<IParameterMetadata, IParameterData> Parameters { get; }

        /// <summary>The text being typed.</summary>
        string CurrentParameterValue { get; }
    }
}
