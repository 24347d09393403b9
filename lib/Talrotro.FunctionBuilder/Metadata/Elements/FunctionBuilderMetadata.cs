/*
 * Loads the embedded function metadata and answers lookups, listings and checks over it. The
 * constructor indexes the ValueSet elements by Id, builds a FunctionMetadata for each Function
 * element in document order, and indexes the functions by id ignoring case. It then gives each
 * overload the parameters it inherits. Validation rewrites the error lists of a FunctionData and
 * counts only non-blank values, through the same FunctionMetadata.CountValues that the save check
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Elements
{
    /// <summary>
    /// The functions of the embedded FunctionMetadata.xml, read once when this is made. The value
    /// services the parameters name are resolved by name through <c>resolveService</c> (the
    /// container, in the UI) when their values are asked for.
    /// </summary>
    public class FunctionBuilderMetadata : IFunctionBuilderMetadata
    {
        /// <summary>
        /// If the resource is not found, GetManifestResourceStream returns null and XDocument.Load
        /// then throws.
        /// </summary>
        public const string ResourceName = "Talrotro.FunctionBuilder.Metadata.FunctionMetadata.xml";

        private readonly List<IFunctionMetadata> _functions;
        private readonly Dictionary<string, IFunctionMetadata> _functionsById;

        public FunctionBuilderMetadata(Func<string, IStandardSetProviderAsyncService> resolveService)
        {
            XDocument document;
            using (var stream = typeof(FunctionBuilderMetadata).Assembly.GetManifestResourceStream(ResourceName))
            {
                document = XDocument.Load(stream);
            }
            // ValueSet elements keyed by their Id attribute and handed to every function; a
            // missing or repeated Id makes ToDictionary throw.
            var valueSets = document.Root.Elements("ValueSet").ToDictionary(e => (string)e.Attribute("Id"));
            var functions = document.Root.Elements("Function").Select(e => new FunctionMetadata(e, valueSets, resolveService)).ToList();
            _functions = functions.Cast<IFunctionMetadata>().ToList();
            // Two function ids that are equal ignoring case make ToDictionary throw here.
            _functionsById = _functions.ToDictionary(f => f.Id, StringComparer.OrdinalIgnoreCase);

            // An overload has the parameters of the function it overloads that it does not define itself.
            foreach (var overload in functions.Where(f => f.OverloadsFunctionId != null))
            {
                // Taken before AddRange, so the filter compares only against the parameters the
                // overload defines itself. Example: own A, with base A and B, gives A and then the
                // base's B.
                var own = overload.Parameters.ToList();
                // The base's parameter objects are added as they are, not copied. An
                // OverloadsFunctionId that names no function makes the indexer throw
                // KeyNotFoundException.
                overload.Parameters.AddRange(_functionsById[overload.OverloadsFunctionId].Parameters
                    .Where(bp => own.All(p => !string.Equals(p.Id, bp.Id, StringComparison.OrdinalIgnoreCase))));
            }
        }

        public IEnumerable<IFunctionMetadata> Functions
        {
            get { return _functions; }
        }

        public bool TryGetFunctionMetadata(string functionId, out IFunctionMetadata functionMetadata, bool useCache = false)
        {
            functionMetadata = null;
            // The lookup ignores case; a null or unknown id gives false with null metadata.
            return functionId != null && _functionsById.TryGetValue(functionId, out functionMetadata);
        }

        public bool TryGetMetadata(string functionId, string parameterId, out IFunctionMetadata functionMetadata, out IParameterMetadata parameterMetadata, bool useCache = false)
        {
            parameterMetadata = null;
            // Both lookups must succeed; useCache reaches the parameter lookup, where it picks the
            // lazily built index.
            return TryGetFunctionMetadata(functionId, out functionMetadata, useCache)
                && functionMetadata.TryGetParameterMetadata(parameterId, out parameterMetadata, useCache);
        }

        public IEnumerable<KeyDescriptionTuple> GetFunctionListDisplayValues(string text, Func<IFunctionMetadata, bool> filter)
        {
            // Functions that pass the filter are sorted by id ignoring case and become UseKey
            // entries before the text narrows them, so each group of matches keeps that sorted
            // order.
            var tuples = _functions.Where(filter).OrderBy(f => f.Id, StringComparer.OrdinalIgnoreCase).Select(f => new KeyDescriptionTuple
            {
                Key = f.Id,
                DisplayName = f.DisplayName,
                Description = f.ShortDescription,
                BbHelpId = f.BbHelpId,
                Action = KeyDescriptionActionEnum.UseKey
            }).ToList();
            return KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(tuples, text);
        }

        /// <summary>
        /// A mandatory parameter that is absent is an error of the function; one without a value,
        /// or a parameter with more values than it takes, is an error of the parameter.
        /// </summary>
        public void GetFunctionErrors(string functionId, FunctionData functionData)
        {
            var functionMetadata = functionData.FunctionMetadata;
            // Metadata already set on the data wins, and the id is looked up only when it is
            // absent; with neither, the error lists are left as they were.
            if (functionMetadata == null && !TryGetFunctionMetadata(functionId, out functionMetadata))
            {
                return;
            }
            functionData.Errors.Clear();
            // One function error for each mandatory parameter that has no entry in Parameters at
            // all.
            functionData.Errors.AddRange(functionMetadata.Parameters
                .Where(p => p.IsMandatory && !functionData.Parameters.ContainsKey(p))
                .Select(p => new MetadataError(string.Format("{0} is missing.", p.DisplayName))));
            foreach (var parameter in functionData.Parameters)
            {
                // Counts non-blank values only: the values "", "X" and " " give 1.
                var count = FunctionMetadata.CountValues(functionData, parameter.Key);
                parameter.Value.Errors.Clear();
                // The branches exclude each other, so a parameter gets at most one error; an
                // optional parameter with no values gets none.
                if (parameter.Key.IsMandatory && count == 0)
                {
                    parameter.Value.Errors.Add(new MetadataError(string.Format("{0} needs a value.", parameter.Key.DisplayName)));
                }
                else if (count > parameter.Key.MaxValueCount)
                {
                    // Example: MaxValueCount 1 with two non-blank values gives "... takes at most
                    // 1 value(s)."; MaxValueCount 0 with any value gives "... takes no value."
                    parameter.Value.Errors.Add(new MetadataError(parameter.Key.MaxValueCount == 0
                        ? string.Format("{0} takes no value.", parameter.Key.DisplayName)
                        : string.Format("{0} takes at most {1} value(s).", parameter.Key.DisplayName, parameter.Key.MaxValueCount)));
                }
            }
        }

        public IEnumerable<IFunctionMetadata> GetOverloadSet(IFunctionMetadata functionMetadata)
        {
            // An overload's base id is its OverloadsFunctionId, so the result is the base function
            // and all its overloads, the given one included, in document order.
            var baseId = functionMetadata.GetBaseFunctionId();
            return _functions.Where(f => string.Equals(f.GetBaseFunctionId(), baseId, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>The enum value an attribute names, or the default when it is absent.</summary>
        internal static T Read<T>(XElement element, string attribute, T defaultValue) where T : struct
        {
            var text = (string)element.Attribute(attribute);
            // Enum.Parse here is case-sensitive and throws on a name the enum lacks.
            return text == null ? defaultValue : (T)Enum.Parse(typeof(T), text);
        }

        /// <summary>The help id of each flavour from the &lt;BbHelpIds&gt; children, or null when there are none.</summary>
        internal static Dictionary<FunctionFlavorEnum, string> ReadBbHelpIds(XElement element)
        {
            // A child without a Flavor attribute counts as DefaultNoSpecialization; two children
            // with the same flavour make ToDictionary throw.
            var helpIds = element.Elements("BbHelpIds").ToDictionary(e => Read(e, "Flavor", FunctionFlavorEnum.DefaultNoSpecialization), e => (string)e.Attribute("BbHelpId"));
            return helpIds.Any() ? helpIds : null;
        }
    }
}
