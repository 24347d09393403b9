// Stands in for the data server's reference data: DataServer.xml, loaded once, and the search the look-up services share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Enumerations;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>The securities, fields and saved searches of the embedded DataServer.xml.</summary>
    internal class ServerData
    {
        public static readonly StringComparer IgnoreCase = StringComparer.OrdinalIgnoreCase;

        public static ServerData Instance { get; } = new ServerData();

        private ServerData()
        {
            XElement root;
            using (var stream = typeof(ServerData).Assembly.GetManifestResourceStream("Talrotro.FunctionBuilder.DataServer.DataServer.xml"))
            {
                root = XDocument.Load(stream).Root;
            }
            Securities = root.Elements("Security").Select(s => new Security
            {
                Key = (string)s.Attribute("Key"),
                Name = (string)s.Attribute("Name"),
                Sector = (string)s.Attribute("Sector"),
                Values = s.Elements("Value").ToDictionary(v => (string)v.Attribute("Field"), v => v.Value, IgnoreCase)
            }).ToList();
            Fields = root.Elements("Field").Select(f => new Field
            {
                Mnemonic = (string)f.Attribute("Mnemonic"),
                Description = (string)f.Attribute("Description"),
                Type = (FieldDataTypeEnum)Enum.Parse(typeof(FieldDataTypeEnum), (string)f.Attribute("Type")),
                Overrides = Words(f, "Overrides"),
                Sectors = Words(f, "Sectors"),
                Chains = Words(f, "Chains"),
                Bql = (BqlFieldDataTypeEnum)Enum.Parse(typeof(BqlFieldDataTypeEnum), (string)f.Attribute("Bql") ?? "STRING"),
                Enums = f.Elements("Enum").Select(e => Tuple.Create((string)e.Attribute("Key"), (string)e.Attribute("Description"))).ToList()
            }).ToList();
            Searches = root.Elements("Search").Select(s => new Search
            {
                Id = (int)s.Attribute("Id"),
                Key = (string)s.Attribute("Key"),
                Description = (string)s.Attribute("Description"),
                Criteria = s.Elements("Criterion").Select(c => c.Value).ToList()
            }).ToList();
        }

        public List<Security> Securities { get; }

        public List<Field> Fields { get; }

        public List<Search> Searches { get; }

        public Security FindSecurity(string key)
        {
            return Securities.FirstOrDefault(s => IgnoreCase.Equals(s.Key, key?.Trim()));
        }

        public Field FindField(string mnemonic)
        {
            return Fields.FirstOrDefault(f => IgnoreCase.Equals(f.Mnemonic, mnemonic?.Trim()));
        }

        /// <summary>The security's market sector, else the last word of the text (its yellow key).</summary>
        public string GetSector(string security)
        {
            return FindSecurity(security)?.Sector ?? security?.Trim().Split(' ').Last();
        }

        /// <summary>The first value of the function's security parameter, as resolved when it is a reference.</summary>
        public static string GetSecurity(IFunctionData functionData)
        {
            return functionData.Parameters
                .Where(p => p.Key.AsyncValuesServiceProviderName == SetProviderServices.SecurityEntitySetProvider.ToString())
                .SelectMany(p => p.Value.Values).Select(GetValue).FirstOrDefault();
        }

        public static string GetValue(ParameterValueData value)
        {
            return value.ExternalValue.FirstOrDefault() ?? value.StringValue;
        }

        /// <summary>
        /// The tuples matching the text, best first: the exact key, then keys starting with it, then
        /// keys or descriptions containing it; all of them for a blank text.
        /// </summary>
        public static List<KeyDescriptionTuple> Match(IEnumerable<KeyDescriptionTuple> tuples, string text, int maxCount = int.MaxValue)
        {
            return KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(tuples.ToList(), text)
                .OrderBy(kdt => !kdt.IsExactMatch)
                .Take(maxCount)
                .ToList();
        }

        private static string[] Words(XElement element, string attribute)
        {
            return ((string)element.Attribute(attribute) ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal class Security
        {
            public string Key, Name, Sector;
            public Dictionary<string, string> Values;
        }

        internal class Field
        {
            public string Mnemonic, Description;
            public FieldDataTypeEnum Type;
            public BqlFieldDataTypeEnum Bql;
            public string[] Overrides, Sectors, Chains;
            public List<Tuple<string, string>> Enums;
        }

        internal class Search
        {
            public int Id;
            public string Key, Description;
            public List<string> Criteria;
        }
    }
}
