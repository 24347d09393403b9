/*
 * Builds the metadata of one function parameter from an XML element and serves the values offered
 * for it. The constructor reads every attribute once, with a default for each missing one, and
 * merges the values of a named value set with the element's own Value children into a private
 * list. BeginGetDisplayValues either starts a call on a service found through the resolver passed
 * in, or returns copies of the listed values at once. EndGetDisplayValues must get the result of
 * that same Begin call, since it tells the two cases apart by the AsyncState the Begin call
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talrotro.FunctionBuilder.Common.Async;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Elements
{
    /// <summary>A parameter read from a &lt;Parameter&gt; element; its attributes are named after the properties.</summary>
    public class ParameterMetadata : IParameterMetadata
    {
        /// <summary>
        /// Maps a service name to its values service; it is only called from BeginGetDisplayValues
        /// when AsyncValuesServiceProviderName is set, not at construction.
        /// </summary>
        private readonly Func<string, IStandardSetProviderAsyncService> _resolveService;
        /// <summary>
        /// Filled once in the constructor and never handed out itself: BeginGetDisplayValues gives
        /// out copies, so callers can change the tuples they get without changing this list.
        /// </summary>
        private readonly List<KeyDescriptionTuple> _values;

        /// <summary>
        /// valueSets maps a set name to the element holding that set's Value children; a Values
        /// attribute naming a set that is not in it makes the indexer throw KeyNotFoundException
        /// here.
        /// </summary>
        public ParameterMetadata(XElement element, IFunctionMetadata parent, IDictionary<string, XElement> valueSets, Func<string, IStandardSetProviderAsyncService> resolveService)
        {
            _resolveService = resolveService;
            Parent = parent;
            Id = (string)element.Attribute("Id");
            // DisplayName falls back to the id, and ValueDisplayName in turn to DisplayName, so an
            // element with only an Id gives all three the same text.
            DisplayName = (string)element.Attribute("DisplayName") ?? Id;
            ValueDisplayName = (string)element.Attribute("ValueDisplayName") ?? DisplayName;
            LongDescription = (string)element.Attribute("LongDescription");
            BbHelpId = (string)element.Attribute("BbHelpId");
            BbHelpIds = FunctionBuilderMetadata.ReadBbHelpIds(element);
            IsMandatory = (bool?)element.Attribute("IsMandatory") ?? false;
            // A missing MaxValueCount means one value.
            MaxValueCount = (int?)element.Attribute("MaxValueCount") ?? 1;
            // The default type depends on IsMandatory, so IsMandatory must be read first: without
            // an FbParameterType attribute a mandatory parameter is Mandatory and any other is
            // Override.
            FbParameterType = FunctionBuilderMetadata.Read(element, "FbParameterType", IsMandatory ? FbParameterTypeEnum.Mandatory : FbParameterTypeEnum.Override);
            BbParameterDataType = FunctionBuilderMetadata.Read(element, "BbParameterDataType", BbParameterDataTypeEnum.Undefined);
            QuoteMode = FunctionBuilderMetadata.Read(element, "QuoteMode", QuoteModeEnum.Unknown);
            ValueFormatString = (string)element.Attribute("ValueFormatString");
            NoAutocomplete = (bool?)element.Attribute("NoAutocomplete") ?? false;
            IsSupportsPlaceholderValues = (bool?)element.Attribute("IsSupportsPlaceholderValues") ?? false;
            IsFixedValue = (bool?)element.Attribute("IsFixedValue") ?? false;
            OverloadValue = (string)element.Attribute("OverloadValue");
            // Flavor names are separated by single spaces; a missing attribute leaves the array
            // null, and a name that is not a FunctionFlavorEnum member makes Enum.Parse throw.
            FunctionFlavorVisibility = ((string)element.Attribute("FunctionFlavorVisibility"))?.Split(' ')
                .Select(f => (FunctionFlavorEnum)Enum.Parse(typeof(FunctionFlavorEnum), f)).ToArray();
            MayHaveOverrides = (bool?)element.Attribute("MayHaveOverrides") ?? false;
            IsPerValueOverrides = (bool?)element.Attribute("IsPerValueOverrides") ?? false;
            HintProcessorName = (string)element.Attribute("HintProcessorName");
            CustomTokenProcessorName = (string)element.Attribute("CustomTokenProcessorName");
            AsyncValuesServiceProviderName = (string)element.Attribute("AsyncValuesServiceProviderName");
            AsyncOverridesServiceProviderName = (string)element.Attribute("AsyncOverridesServiceProviderName");
            OptionalParameterProviderServiceName = (string)element.Attribute("OptionalParameterProviderServiceName");
            LockedToParameterId = (string)element.Attribute("LockedTo");

            // The values of a named value set (e.g. the date helpers) come first, then the parameter's own.
            var valueSet = (string)element.Attribute("Values");
            // The set's values come before the element's own, e.g. a set of two and one own value
            // give three entries, the set's first; a value without an Action uses its key, and
            // ToList reads the XML only once.
            _values = (valueSet == null ? Enumerable.Empty<XElement>() : valueSets[valueSet].Elements("Value"))
                .Concat(element.Elements("Value"))
                .Select(v => new KeyDescriptionTuple
                {
                    Key = (string)v.Attribute("Key"),
                    Description = (string)v.Attribute("Description"),
                    Action = FunctionBuilderMetadata.Read(v, "Action", KeyDescriptionActionEnum.UseKey)
                })
                .ToList();
        }

        public IFunctionMetadata Parent { get; }

        public string Id { get; }

        public string DisplayName { get; }

        public string ValueDisplayName { get; }

        public string LongDescription { get; }

        public string BbHelpId { get; }

        public Dictionary<FunctionFlavorEnum, string> BbHelpIds { get; }

        public bool IsMandatory { get; }

        public int MaxValueCount { get; }

        public FbParameterTypeEnum FbParameterType { get; }

        public BbParameterDataTypeEnum BbParameterDataType { get; }

        public QuoteModeEnum QuoteMode { get; }

        public string ValueFormatString { get; }

        public bool NoAutocomplete { get; }

        public bool IsSupportsPlaceholderValues { get; }

        public bool IsFixedValue { get; }

        public string OverloadValue { get; }

        public FunctionFlavorEnum[] FunctionFlavorVisibility { get; }

        public bool MayHaveOverrides { get; }

        public bool IsPerValueOverrides { get; }

        public string HintProcessorName { get; }

        public string CustomTokenProcessorName { get; }

        public string AsyncValuesServiceProviderName { get; }

        public string AsyncOverridesServiceProviderName { get; }

        public string OptionalParameterProviderServiceName { get; }

        /// <summary>The id of the parameter whose value this one copies.</summary>
        public string LockedToParameterId { get; }

        /// <summary>
        /// With a values service, the service's call (its result is read in EndGetDisplayValues);
        /// otherwise an immediate result with copies of the listed values. Entries that open a
        /// helper rather than write their key are never filtered out by the typed text.
        /// </summary>
        public IAsyncResult BeginGetDisplayValues(FunctionData functionData)
        {
            // A name that is empty or only whitespace counts as none, so the listed values are
            // used.
            if (!string.IsNullOrWhiteSpace(AsyncValuesServiceProviderName))
            {
                var service = _resolveService(AsyncValuesServiceProviderName);
                var call = service.BeginGetValuesOfSet(functionData, null);
                // The service and its call travel in AsyncState so that EndGetDisplayValues can
                // end the call on the same service that began it.
                return new GenericAsyncResult<IEnumerable<KeyDescriptionTuple>>
                {
                    IsCompleted = call.IsCompleted,
                    AsyncWaitHandle = call.AsyncWaitHandle,
                    CompletedSynchronously = call.CompletedSynchronously,
                    AsyncState = Tuple.Create(service, call)
                };
            }
            // Each tuple is copied, so changes made by the caller do not reach the stored list.
            var values = _values.Select(v => new KeyDescriptionTuple
            {
                Key = v.Key,
                Description = v.Description,
                Action = v.Action
            }).ToList();
            // The null state marks the listed-values case for EndGetDisplayValues.
            return GenericAsyncResult<IEnumerable<KeyDescriptionTuple>>.CreateImmediateResult(null, values);
        }

        public List<KeyDescriptionTuple> EndGetDisplayValues(IAsyncResult asyncResult)
        {
            // A result that did not come from BeginGetDisplayValues fails this cast with
            // InvalidCastException.
            var result = (GenericAsyncResult<IEnumerable<KeyDescriptionTuple>>)asyncResult;
            // The as cast yields null for an immediate result, whose state is null.
            var call = result.AsyncState as Tuple<IStandardSetProviderAsyncService, IAsyncResult>;
            // A service call is ended on its own service, otherwise the stored values are
            // returned; ToList gives a new list in both cases.
            return (call != null ? call.Item1.EndGetValuesOfSet(call.Item2) : result.Result).ToList();
        }

        public List<ParameterValueData> GetParameterValueData(IEnumerable<Tuple<Guid, string, bool>> parameterValues)
        {
            // Item1 becomes the unique identifier, Item2 the text and Item3 the literal flag; the
            // order of the input is kept.
            return parameterValues.Select(v => new ParameterValueData { UniqueIdentifier = v.Item1, StringValue = v.Item2, IsValueLiteral = v.Item3 }).ToList();
        }
    }
}
