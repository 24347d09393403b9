// Stands in for the data server's enumerated field values ("BqlEnumeratedFieldValues") of the predicate editor.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>The enumerated values of the field named by the "FieldId" setting that match the text.</summary>
    public class BqlEnumeratedFieldValueService : IBqlEnumeratedFieldValueService
    {
        public bool GetIsEnumeratedField(string fieldId)
        {
            return ServerData.Instance.FindField(fieldId)?.Enums.Any() == true;
        }

        public IEnumerable<KeyDescriptionTuple> GetMatchingEntries(string searchString, int maxCount, Dictionary<string, object> settings)
        {
            object fieldId = null;
            settings?.TryGetValue("FieldId", out fieldId);
            var values = ServerData.Instance.FindField(fieldId as string)?.Enums
                .Select(e => new KeyDescriptionTuple { Key = e.Item1, Description = e.Item2, Action = KeyDescriptionActionEnum.InsertText });
            return ServerData.Match(values ?? Enumerable.Empty<KeyDescriptionTuple>(), searchString, maxCount);
        }

        /// <summary>The task is returned unstarted: the callers start it.</summary>
        public Task<IEnumerable<KeyDescriptionTuple>> GetMatchingEntriesAsync(string searchString, int maxCount, Dictionary<string, object> settings)
        {
            return new Task<IEnumerable<KeyDescriptionTuple>>(() => GetMatchingEntries(searchString, maxCount, settings));
        }
    }
}
