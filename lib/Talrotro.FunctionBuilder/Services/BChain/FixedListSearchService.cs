using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>
    /// A search over a fixed list of the predicate editor: entries whose key starts with the text
    /// come first (an exact key match ahead of them), then those that contain it.
    /// </summary>
    public abstract class FixedListSearchService : ISearchService
    {
        public IEnumerable<KeyDescriptionTuple> GetMatchingEntries(string searchString, int maxCount, Dictionary<string, object> settings)
        {
            return KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(CreateEntries().ToList(), searchString)
                .OrderBy(kdt => !kdt.IsExactMatch)
                .Take(maxCount)
                .ToList();
        }

        /// <summary>The task is returned unstarted: the callers start it.</summary>
        public Task<IEnumerable<KeyDescriptionTuple>> GetMatchingEntriesAsync(string searchString, int maxCount, Dictionary<string, object> settings)
        {
            return new Task<IEnumerable<KeyDescriptionTuple>>(() => GetMatchingEntries(searchString, maxCount, settings));
        }

        /// <summary>Fresh tuples on each call, since matching marks them.</summary>
        protected abstract IEnumerable<KeyDescriptionTuple> CreateEntries();

        protected static KeyDescriptionTuple Entry(string key, string description, KeyDescriptionActionEnum action = KeyDescriptionActionEnum.InsertText)
        {
            return new KeyDescriptionTuple { Key = key, Description = description, Action = action };
        }
    }
}
