// Stands in for the data server's chain field search ("BChainFieldsService") of the predicate editor.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>
    /// The fields a chain can be filtered on (those of the "ChainType" setting, when given) that
    /// match the text, with their BQL data type; only the exact one under the "ExactMatch" setting.
    /// </summary>
    public class BChainFieldsService : ISearchService
    {
        public IEnumerable<KeyDescriptionTuple> GetMatchingEntries(string searchString, int maxCount, Dictionary<string, object> settings)
        {
            object chainType = null, exactMatch = null;
            settings?.TryGetValue("ChainType", out chainType);
            settings?.TryGetValue("ExactMatch", out exactMatch);
            var chain = (chainType as string)?.Trim(' ', '"');
            var fields = ServerData.Instance.Fields
                .Where(f => f.Chains.Any() && (string.IsNullOrEmpty(chain) || f.Chains.Contains(chain, ServerData.IgnoreCase)))
                .Select(f => new KeyDescriptionTuple
                {
                    Key = f.Mnemonic,
                    Description = f.Description,
                    FieldDataType = f.Type,
                    BqlFieldDataType = f.Bql,
                    Action = KeyDescriptionActionEnum.InsertText
                });
            var matches = ServerData.Match(fields, searchString, maxCount);
            return exactMatch as bool? == true ? matches.Where(kdt => kdt.IsExactMatch).ToList() : matches;
        }

        /// <summary>The task is returned unstarted: the callers start it.</summary>
        public Task<IEnumerable<KeyDescriptionTuple>> GetMatchingEntriesAsync(string searchString, int maxCount, Dictionary<string, object> settings)
        {
            return new Task<IEnumerable<KeyDescriptionTuple>>(() => GetMatchingEntries(searchString, maxCount, settings));
        }
    }
}
