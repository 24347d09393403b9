using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Interfaces
{
    /// <summary>Tells which flavor of a function the values of its parameters make; registered under the base function id.</summary>
    public interface IFunctionFlavorAnalyzer
    {
        FunctionFlavorEnum GetFunctionFlavor(IFunctionMetadata functionMetadata, IFunctionData functionData);
    }
}
