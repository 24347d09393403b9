using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Interfaces
{
    /// <summary>Hides optional parameters from the list of a function that names this filter.</summary>
    public interface IFunctionMetadataCustomFilter
    {
        bool IsVisible(IParameterMetadata parameterMetadata, FunctionData functionData);
    }
}
