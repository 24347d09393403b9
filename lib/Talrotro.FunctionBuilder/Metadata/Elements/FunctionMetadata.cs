/*
 * Builds one function from its XML element and answers the editor's questions about it. The
 * constructor reads the attributes and creates a ParameterMetadata for each Parameter child, with
 * this function as its owner. It also prepares a lazy id index that stays unbuilt until a cached
 * lookup. The queries about absent parameters, saving, optional parameter entries, the prompt and
 * locked values all work over the Parameters list in its order. CountValues ignores blank values
 * and is shared with FunctionBuilderMetadata's validation, so saving and error checking agree on
 * what counts as a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Text;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Elements
{
    /// <summary>A function read from a &lt;Function&gt; element; its attributes are named after the properties.</summary>
    public class FunctionMetadata : IFunctionMetadata
    {
        /// <summary>
        /// The function's own overrides service name, used only when no parameter names one.
        /// </summary>
        private readonly string _asyncOverridesServiceProviderName;
        private readonly Lazy<Dictionary<string, IParameterMetadata>> _parametersById;

        public FunctionMetadata(XElement element, IDictionary<string, XElement> valueSets, Func<string, IStandardSetProviderAsyncService> resolveService)
        {
            Id = (string)element.Attribute("Id");
            // DisplayName falls back to Id when the attribute is absent.
            DisplayName = (string)element.Attribute("DisplayName") ?? Id;
            ShortDescription = (string)element.Attribute("ShortDescription");
            BbHelpId = (string)element.Attribute("BbHelpId");
            BbHelpIds = FunctionBuilderMetadata.ReadBbHelpIds(element);
            // Visible unless the attribute is present and false; a value that cannot be read as a
            // boolean makes the cast throw FormatException.
            IsVisible = (bool?)element.Attribute("IsVisible") ?? true;
            // One list for every hosting app.
            var list = (string)element.Attribute("List");
            // An absent attribute gives null rather than an empty list; a list name that
            // UiListEnum lacks makes Enum.Parse throw.
            FunctionListVisibilities = list == null ? null : Enum.GetValues(typeof(HostingAppEnum)).Cast<HostingAppEnum>()
                .Select(app => Tuple.Create(app, (UiListEnum)Enum.Parse(typeof(UiListEnum), list))).ToList();
            OptionalParameterProviderServiceName = (string)element.Attribute("OptionalParameterProviderServiceName");
            IsSupportsFunctionFlavor = (bool?)element.Attribute("IsSupportsFunctionFlavor") ?? false;
            CustomFunctionMetadataFilterName = (string)element.Attribute("CustomFunctionMetadataFilterName");
            OverloadsFunctionId = (string)element.Attribute("OverloadsFunctionId");
            DoKeepOverloadFunctionName = (bool?)element.Attribute("DoKeepOverloadFunctionName") ?? false;
            BbFunctionFlags = FunctionBuilderMetadata.Read(element, "BbFunctionFlags", BbFunctionFlagsEnum.None);
            _asyncOverridesServiceProviderName = (string)element.Attribute("AsyncOverridesServiceProviderName");
            Parameters = new ParameterMetadataList();
            // Parameters are built in XML order; the overload merging in FunctionBuilderMetadata
            // later appends inherited parameters after these.
            Parameters.AddRange(element.Elements("Parameter").Select(p => new ParameterMetadata(p, this, valueSets, resolveService)));
            // Built on the first lookup with useCache, from Parameters as they stand at that
            // moment, so a later AddRange does not reach it; ids that are equal ignoring case make
            // ToDictionary throw then.
            _parametersById = new Lazy<Dictionary<string, IParameterMetadata>>(() => Parameters.ToDictionary(p => p.Id, StringComparer.OrdinalIgnoreCase));
        }

        public string Id { get; }

        public string DisplayName { get; }

        public string ShortDescription { get; }

        public string BbHelpId { get; }

        public Dictionary<FunctionFlavorEnum, string> BbHelpIds { get; }

        public bool IsVisible { get; }

        public IEnumerable<Tuple<HostingAppEnum, UiListEnum>> FunctionListVisibilities { get; }

        public ParameterMetadataList Parameters { get; }

        public string OptionalParameterProviderServiceName { get; }

        public bool IsSupportsFunctionFlavor { get; }

        public string CustomFunctionMetadataFilterName { get; }

        public string OverloadsFunctionId { get; }

        public bool DoKeepOverloadFunctionName { get; }

        public BbFunctionFlagsEnum BbFunctionFlags { get; }

        public string GetBaseFunctionId()
        {
            // An overload reports the function it overloads and any other function reports its own
            // id; GetOverloadSet groups functions by this.
            return OverloadsFunctionId ?? Id;
        }

        /// <summary>The overrides service of the first parameter that has one, else the function's own.</summary>
        public string GetAsyncOverridesServiceProviderName()
        {
            // The first parameter in list order with a non-blank name wins; if none has one, the
            // function's own field is returned, which may be null.
            return Parameters.Select(p => p.AsyncOverridesServiceProviderName).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n))
                ?? _asyncOverridesServiceProviderName;
        }

        public IEnumerable<IParameterMetadata> GetAbsentMandatoryParameters(IEnumerable<string> currentParameterIds)
        {
            return GetAbsentParameters(currentParameterIds, true);
        }

        public IEnumerable<IParameterMetadata> GetAbsentOptionalParameters(IEnumerable<string> currentParameterIds)
        {
            return GetAbsentParameters(currentParameterIds, false);
        }

        public IEnumerable<IParameterMetadata> GetOverloadedParameters()
        {
            return Parameters.Where(p => p.OverloadValue != null);
        }

        public bool GetIsSaveEnabled(FunctionData functionData)
        {
            // True when each mandatory parameter has at least one non-blank value, so a value of
            // only spaces blocks saving; a function with no mandatory parameters can always save.
            return Parameters.Where(p => p.IsMandatory).All(p => CountValues(functionData, p) > 0);
        }

        /// <summary>
        /// Appends to the given list. Mandatory parameters are never offered. A null flavour, or a
        /// parameter without FunctionFlavorVisibility, skips the flavour check, and a null custom
        /// filter skips that check.
        /// </summary>
        public void GetOptionalParameterDisplayValues(List<KeyDescriptionTuple> displayValues, FunctionData functionData, FunctionFlavorEnum? functionFlavor, IFunctionMetadataCustomFilter functionMetadataCustomFilter)
        {
            // A parameter already in the function is offered again only while its own id is edited;
            // the ids are matched with the text typed as the id.
            displayValues.AddRange(KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(Parameters
                .Where(p => !p.IsMandatory && (p == functionData.CurrentParameter || !functionData.Parameters.ContainsKey(p)))
                .Where(p => functionFlavor == null || p.FunctionFlavorVisibility == null || p.FunctionFlavorVisibility.Contains(functionFlavor.Value))
                .Where(p => functionMetadataCustomFilter == null || functionMetadataCustomFilter.IsVisible(p, functionData))
                .Select(p => new KeyDescriptionTuple
                {
                    Key = p.Id,
                    DisplayName = p.DisplayName,
                    Description = p.LongDescription,
                    BbHelpId = p.BbHelpId,
                    Action = KeyDescriptionActionEnum.UseKey
                }).ToList(), functionData.CurrentParameterValue));
        }

        /// <summary>
        /// The mandatory parameters, then the selected optional one, then "..." while other optional
        /// parameters exist. The function id is bold when selected, else the selected parameter.
        /// </summary>
        public IEnumerable<TextRun> GetPrompt(bool isFunctionIdSelected, bool isParameterSelected, string parameterId)
        {
            IParameterMetadata selected = null;
            if (isParameterSelected)
            {
                // An unknown id leaves selected null, so only the mandatory parameters show and
                // none of them is bold.
                TryGetParameterMetadata(parameterId, out selected);
            }
            // Keeps the Parameters order, so a selected optional parameter shows where it stands
            // in that list.
            var shown = Parameters.Where(p => p.IsMandatory || p == selected).ToList();
            var runs = new List<TextRun> { Run(DisplayName, isFunctionIdSelected), Run("(", false) };
            foreach (var p in shown)
            {
                // Every shown parameter but the first gets a leading separator.
                if (p != shown[0])
                {
                    runs.Add(Run(", ", false));
                }
                runs.Add(Run(p.DisplayName, p == selected));
            }
            // Example: mandatory A and B, optional C and D, with C selected, gives Name(A, B, C,
            // ...) with C bold; no mandatory parameters and nothing selected gives Name(...). The
            // name's boldness depends only on isFunctionIdSelected.
            if (Parameters.Any(p => !shown.Contains(p)))
            {
                runs.Add(Run(shown.Any() ? ", ..." : "...", false));
            }
            runs.Add(Run(")", false));
            return runs;
        }

        public bool TryGetParameterMetadata(string parameterId, out IParameterMetadata parameterMetadata, bool useCache = false)
        {
            parameterMetadata = null;
            // A null id finds nothing on both paths.
            if (parameterId == null)
            {
                return false;
            }
            if (useCache)
            {
                // Both paths ignore case; the uncached scan below returns the first match in list
                // order.
                return _parametersById.Value.TryGetValue(parameterId, out parameterMetadata);
            }
            parameterMetadata = Parameters.FirstOrDefault(p => string.Equals(p.Id, parameterId, StringComparison.OrdinalIgnoreCase));
            return parameterMetadata != null;
        }

        public bool TryGetValueIsLockedToOtherParameter(string parameterId, out IParameterMetadata lockingParameterMetadata)
        {
            lockingParameterMetadata = null;
            IParameterMetadata parameterMetadata;
            // False when the parameter or the one it is locked to is missing; a parameter that is
            // not a ParameterMetadata yields a null LockedToParameterId through the cast, and so
            // false.
            return TryGetParameterMetadata(parameterId, out parameterMetadata)
                && TryGetParameterMetadata((parameterMetadata as ParameterMetadata)?.LockedToParameterId, out lockingParameterMetadata);
        }

        /// <summary>The number of non-blank values the function data holds for the parameter.</summary>
        internal static int CountValues(FunctionData functionData, IParameterMetadata parameterMetadata)
        {
            IParameterData parameterData;
            // A parameter with no entry counts 0, the same as one holding only blank values.
            return functionData.Parameters.TryGetValue(parameterMetadata, out parameterData)
                ? parameterData.Values.Count(v => !string.IsNullOrWhiteSpace(v.StringValue))
                : 0;
        }

        private IEnumerable<IParameterMetadata> GetAbsentParameters(IEnumerable<string> currentParameterIds, bool isMandatory)
        {
            // Null ids are dropped and the rest match ignoring case; example: for optional A and
            // B, the ids "a" and null leave only B absent.
            var ids = new HashSet<string>(currentParameterIds.Where(id => id != null), StringComparer.OrdinalIgnoreCase);
            // Materialized, so later changes to Parameters do not alter the returned list.
            return Parameters.Where(p => p.IsMandatory == isMandatory && !ids.Contains(p.Id)).ToList();
        }

        private static TextRun Run(string text, bool isBold)
        {
            // The run has no link and the default colour scheme.
            return new TextRun { Text = text, Decorations = isBold ? TextDecorationEnum.Bold : TextDecorationEnum.None };
        }
    }
}
