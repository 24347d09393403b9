using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Talrotro.FunctionBuilder.Common.ExtensionMethods
{
    public static class StringExtensions
    {
        private static readonly Regex UnicodeEscape = new Regex(@"\\u(?<hex>[0-9A-Fa-f]{4})", RegexOptions.CultureInvariant);

        /// <summary>Turns the escapes written as text (<c>\u2193</c>) into their characters, e.g. in hint texts.</summary>
        public static string Unescape(this string text)
        {
            return text == null
                ? null
                : UnicodeEscape.Replace(text, m => ((char)int.Parse(m.Groups["hex"].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>Removes <paramref name="value"/> as often as it stands at the start and at the end: <c>"\"a\"".Strip("\"")</c> is <c>a</c>.</summary>
        public static string Strip(this string text, string value)
        {
            if (text == null || string.IsNullOrEmpty(value))
            {
                return text;
            }
            while (text.StartsWith(value, StringComparison.Ordinal))
            {
                text = text.Substring(value.Length);
            }
            while (text.EndsWith(value, StringComparison.Ordinal))
            {
                text = text.Substring(0, text.Length - value.Length);
            }
            return text;
        }

        /// <summary>
        /// Drops control characters (line and paragraph breaks, tabs …) and moves <paramref name="caretIndex"/>
        /// back by those that stood before it, so it stays between the same visible characters.
        /// </summary>
        public static string RemoveControlCharacters(this string text, ref int caretIndex)
        {
            if (text == null)
            {
                return null;
            }
            var sb = new StringBuilder(text.Length);
            int caret = caretIndex;
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsControl(text[i]))
                {
                    sb.Append(text[i]);
                }
                else if (i < caretIndex)
                {
                    caret--;
                }
            }
            caretIndex = caret;
            return sb.ToString();
        }

        /// <summary>
        /// True when the position (a caret index: the characters before it count) lies inside a quoted
        /// string, i.e. an odd number of double quotes precedes it.
        /// </summary>
        public static bool IndexPositionIsInQuotes(this string text, int index)
        {
            return text != null && text.Take(Math.Max(0, Math.Min(index, text.Length))).Count(c => c == '"') % 2 == 1;
        }
    }
}
