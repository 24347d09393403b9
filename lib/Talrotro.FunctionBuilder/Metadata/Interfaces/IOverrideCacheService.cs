using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Metadata.Interfaces
{
    /// <summary>An overrides service that remembers the overrides it has listed.</summary>
    public interface IOverrideCacheService
    {
        bool TryGetOverrideFromCache(string parameterId, out KeyDescriptionTuple overrideKdt);
    }
}
