/*
 * Fills each cell-reference parameter value's external value list from the host through a cache
 * keyed by trimmed reference text. References not yet cached are requested together, one per
 * distinct text, in a single call waited on for up to two seconds; then every reference value's
 * list is refilled from the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Parsers;

namespace Talrotro.FunctionBuilder.Services.FunctionDataResolver
{
    /// <summary>
    /// Resolves the non-literal values that are cell references through the host's
    /// <see cref="IExternalValueService"/>, remembering each reference's value until
    /// <see cref="DropCache"/>. A reference the host leaves unresolved (or not within the wait) gets
    /// no external value.
    /// </summary>
    public class FunctionDataResolverService : IFunctionDataResolverService
    {
        /// <summary>
        /// An answer slower than this is not used; its references stay uncached and are asked for
        /// again on a later call.
        /// </summary>
        private const int ExternalValuesTimeoutInMs = 2000;

        /// <summary>
        /// Keys compare ignoring case, so 'a1' and 'A1' share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _cache = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly IExternalValueService _externalValueService;
        private readonly IExternalValueReferenceParser _referenceParser;

        public FunctionDataResolverService(IExternalValueService externalValueService, IExternalValueReferenceParser referenceParser)
        {
            _externalValueService = externalValueService;
            _referenceParser = referenceParser;
        }

        public void ResolveExternalValues(FunctionData functionData)
        {
            var references = functionData.Parameters.Values
                .SelectMany(pd => pd.Values)
                .Where(v => v.IsValueLiteral && !string.IsNullOrWhiteSpace(v.StringValue) && _referenceParser.GetIsExternalValueReference(v.StringValue.Trim()))
                .ToList();

            // Example: 'A1', ' a1' and a cached 'B2' give one request with text 'A1', the first
            // key seen, and the first value's identifier.
            var requests = references
                .Where(v => !_cache.ContainsKey(v.StringValue.Trim()))
                .GroupBy(v => v.StringValue.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => new ExternalValue { UniqueIdentifier = g.First().UniqueIdentifier, TextValue = g.Key, IsValueLiteral = true })
                .ToList();
            if (requests.Any())
            {
                var task = _externalValueService.GetExternalValueAsync(requests);
                // A timeout or null result caches nothing; replies with no text or a blank
                // resolved value are not cached either.
                if (task.Wait(ExternalValuesTimeoutInMs) && task.Result != null)
                {
                    foreach (var ev in task.Result.Where(ev => ev.TextValue != null && !string.IsNullOrWhiteSpace(ev.ResolvedValue)))
                    {
                        _cache[ev.TextValue] = ev.ResolvedValue;
                    }
                }
            }

            foreach (var value in references)
            {
                // Cleared first so a reference missing from the cache keeps no earlier value.
                value.ExternalValue.Clear();
                if (_cache.TryGetValue(value.StringValue.Trim(), out var resolved))
                {
                    value.ExternalValue.Add(resolved);
                }
            }
        }

        public void DropCache()
        {
            _cache.Clear();
        }
    }
}
