// Stands in for the data server's screener ("ScreenerCriteriaAsyncService"): the saved searches and their criteria.
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Async;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Talrotro.FunctionBuilder.ScreenerService;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>The saved searches matching the typed text (each with its id), and the criteria lines of a search by id.</summary>
    public class SavedSearchService : ScreenerCriteriaAsyncService, IStandardSetProviderAsyncService
    {
        public override IAsyncResult BeginGetValuesOfSet(int screenId)
        {
            var search = ServerData.Instance.Searches.FirstOrDefault(s => s.Id == screenId);
            return GenericAsyncResult<List<string>>.CreateImmediateResult(screenId, search?.Criteria ?? new List<string>());
        }

        public override IEnumerable<string> EndGetValuesOfSet(IAsyncResult iar)
        {
            return ((GenericAsyncResult<List<string>>)iar).Result;
        }

        public IAsyncResult BeginGetValuesOfSet(IFunctionData functionData, object state)
        {
            var searches = ServerData.Match(ServerData.Instance.Searches.Select(s => new KeyDescriptionTuple
            {
                Key = s.Key,
                Description = s.Description,
                Id = s.Id,
                Action = KeyDescriptionActionEnum.UseKey
            }), functionData.CurrentParameterValue);
            return GenericAsyncResult<List<KeyDescriptionTuple>>.CreateImmediateResult(state, searches);
        }

        IEnumerable<KeyDescriptionTuple> IStandardSetProviderAsyncService.EndGetValuesOfSet(IAsyncResult asyncResult)
        {
            return ((GenericAsyncResult<List<KeyDescriptionTuple>>)asyncResult).Result;
        }
    }
}
