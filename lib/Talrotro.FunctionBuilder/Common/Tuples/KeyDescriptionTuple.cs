using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Interfaces;

namespace Talrotro.FunctionBuilder.Common.Tuples
{
    /// <summary>
    /// One autocomplete entry: a key with its description and what selecting it does. Two tuples are
    /// equal when key (ordinal) and action are equal, since the literal value editor entry may share a
    /// key with a regular entry; they are ordered by key, then action.
    /// </summary>
    public class KeyDescriptionTuple : IEquatable<KeyDescriptionTuple>, IComparable<KeyDescriptionTuple>, IKeyed<string>
    {
        public string Key { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public bool DoShowExtendedDescription { get; set; }

        public string Category { get; set; }

        public string Header { get; set; }

        public string AltValue { get; set; }

        public bool IsRealtime { get; set; }

        public bool IsOverride { get; set; }

        public bool CanHaveOverrides { get; set; }

        public FieldDataTypeEnum FieldDataType { get; set; }

        public BqlFieldDataTypeEnum BqlFieldDataType { get; set; }

        public KeyDescriptionActionEnum Action { get; set; }

        public bool IsNotFilterable { get; set; }

        public bool IsValueLiteral { get; set; }

        public bool IsDefaultValue { get; set; }

        public bool IsExactMatch { get; set; }

        public string BbHelpId { get; set; }

        public Dictionary<FunctionFlavorEnum, string> BbHelpIds { get; set; }

        public string BbHelpTooltip { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Narrows the tuples to those matching the search text, ignoring case: first, in their
        /// original order, the tuples whose key starts with the text (and those marked not
        /// filterable), then the tuples whose key, display name or description contains it
        /// elsewhere. Each tuple's IsExactMatch tells whether its key equals the text. A null or
        /// blank text returns the tuples unfiltered and untouched.
        /// </summary>
        public static IEnumerable<KeyDescriptionTuple> GetMatchingTuplesWithKeyStartPreference(IEnumerable<KeyDescriptionTuple> tuples, string searchText)
        {
            if (tuples == null || string.IsNullOrWhiteSpace(searchText))
            {
                return tuples;
            }

            var text = searchText.Trim();
            var keyStarts = new List<KeyDescriptionTuple>();
            var others = new List<KeyDescriptionTuple>();
            foreach (var kdt in tuples)
            {
                if (kdt.IsNotFilterable || StartsWith(kdt.Key, text))
                {
                    keyStarts.Add(kdt);
                }
                else if (Contains(kdt.Key, text) || Contains(kdt.DisplayName, text) || Contains(kdt.Description, text))
                {
                    others.Add(kdt);
                }
                kdt.IsExactMatch = string.Equals(kdt.Key, text, StringComparison.OrdinalIgnoreCase);
            }
            return keyStarts.Concat(others).ToList();
        }

        private static bool StartsWith(string value, string text)
        {
            return value != null && value.StartsWith(text, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Contains(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool Equals(KeyDescriptionTuple other)
        {
            return other != null && string.Equals(Key, other.Key, StringComparison.Ordinal) && Action == other.Action;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as KeyDescriptionTuple);
        }

        public override int GetHashCode()
        {
            return (Key == null ? 0 : Key.GetHashCode()) ^ (int)Action;
        }

        public int CompareTo(KeyDescriptionTuple other)
        {
            if (other == null)
            {
                return 1;
            }
            int byKey = string.CompareOrdinal(Key, other.Key);
            return byKey != 0 ? byKey : Action.CompareTo(other.Action);
        }
    }
}
