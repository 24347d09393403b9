// Stands in for the data server's overrides look-up ("KeyProvider"): the overrides the function's fields take.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Async;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>
    /// The overrides of the fields in the function's parameters that may have overrides (every
    /// override when it names no known field), matching the typed text; each one listed is remembered.
    /// </summary>
    public class OverridesService : IStandardSetProviderAsyncService, IOverrideCacheService
    {
        private readonly ConcurrentDictionary<string, KeyDescriptionTuple> _cache = new ConcurrentDictionary<string, KeyDescriptionTuple>(ServerData.IgnoreCase);

        public IAsyncResult BeginGetValuesOfSet(IFunctionData functionData, object state)
        {
            var data = ServerData.Instance;
            var fields = functionData.Parameters.Where(p => p.Key.MayHaveOverrides)
                .SelectMany(p => p.Value.Values).Select(v => data.FindField(ServerData.GetValue(v))).Where(f => f != null).ToList();
            var overrides = (fields.Any() ? fields : data.Fields).SelectMany(f => f.Overrides).Distinct(ServerData.IgnoreCase)
                .Select(data.FindField)
                .Select(f => new KeyDescriptionTuple
                {
                    Key = f.Mnemonic,
                    Description = f.Description,
                    FieldDataType = f.Type,
                    IsOverride = true,
                    Action = KeyDescriptionActionEnum.UseKey
                }).ToList();
            overrides.ForEach(kdt => _cache[kdt.Key] = kdt);
            return GenericAsyncResult<List<KeyDescriptionTuple>>.CreateImmediateResult(state, ServerData.Match(overrides, functionData.CurrentParameterValue));
        }

        public IEnumerable<KeyDescriptionTuple> EndGetValuesOfSet(IAsyncResult asyncResult)
        {
            return ((GenericAsyncResult<List<KeyDescriptionTuple>>)asyncResult).Result;
        }

        public bool TryGetOverrideFromCache(string parameterId, out KeyDescriptionTuple overrideKdt)
        {
            return _cache.TryGetValue(parameterId, out overrideKdt);
        }
    }
}
