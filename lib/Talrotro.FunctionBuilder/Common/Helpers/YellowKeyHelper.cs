using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Talrotro.FunctionBuilder.Common.Helpers
{
    /// <summary>
    /// The yellow market sector keys F2 to F11: pressed after a ticker ("IBM US") they complete it with
    /// the sector ("IBM US Equity"), replacing a sector the text already ends with.
    /// </summary>
    public static class YellowKeyHelper
    {
        private static readonly Dictionary<Key, string> Sectors = new Dictionary<Key, string>
        {
            { Key.F2, "Govt" },
            { Key.F3, "Corp" },
            { Key.F4, "Mtge" },
            { Key.F5, "M-Mkt" },
            { Key.F6, "Muni" },
            { Key.F7, "Pfd" },
            { Key.F8, "Equity" },
            { Key.F9, "Comdty" },
            { Key.F10, "Index" },
            { Key.F11, "Curncy" }
        };

        /// <summary>False, with <paramref name="newText"/> null, for other keys and for blank text.</summary>
        public static bool AppendYellowKey(Key key, string text, out string newText)
        {
            newText = null;
            string sector;
            if (string.IsNullOrWhiteSpace(text) || !Sectors.TryGetValue(key, out sector))
            {
                return false;
            }
            var words = text.Trim().Split(' ').ToList();
            if (words.Count > 1 && Sectors.Values.Any(s => string.Equals(s, words.Last(), System.StringComparison.OrdinalIgnoreCase)))
            {
                words.RemoveAt(words.Count - 1);
            }
            newText = string.Join(" ", words) + " " + sector;
            return true;
        }
    }
}
