using System.Collections.Generic;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    /// <summary>Finds up to <c>maxCount</c> entries matching a text; <c>settings</c> carries hints such as "ChainType" or "ExactMatch".</summary>
    public interface ISearchService
    {
        IEnumerable<KeyDescriptionTuple> GetMatchingEntries(string searchString, int maxCount, Dictionary<string, object> settings);

        Task<IEnumerable<KeyDescriptionTuple>> GetMatchingEntriesAsync(string searchString, int maxCount, Dictionary<string, object> settings);
    }
}
