using Talrotro.FunctionBuilder.Metadata.Data;

namespace Talrotro.FunctionBuilder.Services.FunctionDataResolver
{
    /// <summary>Finds what the cell references among a function's parameter values hold.</summary>
    public interface IFunctionDataResolverService
    {
        /// <summary>Fills the ExternalValue of each value that refers to a cell with the cell's value.</summary>
        void ResolveExternalValues(FunctionData functionData);

        /// <summary>Forgets the references resolved so far, so that they are asked for again.</summary>
        void DropCache();
    }
}
