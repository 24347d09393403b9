/*
 * Turns free-typed text into a culture-shaped decimal string while keeping a caret position in
 * step, then parses or formats numbers with the current UI culture. GetDouble and GetDecimal clean
 * their input through GetDecimalString before parsing. IsSubstringMatch and Eat support that
 * cleaning scan. The caret index is passed by ref so it can shift as characters are dropped or
 * inserted.
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
    using System;
    using System.Linq;
    using System.Text;

    public static class NumberTextHelper
    {
        /// <summary>
        /// These fields are captured from CurrentUICulture once, when the class initializes; they
        /// are writable, so a later culture change only applies if a caller reassigns them.
        /// </summary>
        public static string NumberDecimalSeparator
            = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;

        public static string NegativeSign
            = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NegativeSign;

        public static string PositiveSign
            = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.PositiveSign;

        public static string NumberGroupSeparator
            = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberGroupSeparator;

        public static double GetDouble(string s)
        {
            var caretIndex = 0;
            // The caret is not used here. Parse follows the UI culture, like the cleaning step.
            return double.Parse(GetDecimalString(s, ref caretIndex), System.Globalization.CultureInfo.CurrentUICulture);
        }

        public static decimal GetDecimal(string s)
        {
            var caretIndex = 0;
            return decimal.Parse(GetDecimalString(s, ref caretIndex), System.Globalization.CultureInfo.CurrentUICulture);
        }

        public static bool HasNumericCharacter(string s)
        {
            // char.IsNumber accepts more than the char.IsDigit test used in cleaning, so a true
            // result does not promise that a digit survives it.
            return s.Any(c => char.IsNumber(c));
        }

        /// <summary>
        /// Adds a + character to the beginning of the string,
        /// adjusting the caret position as necessary..
        /// </summary>
        /// <param name="s">String to adjust.</param>
        /// <param name="caretIndex">Caret index to adjust.</param>
        /// <returns></returns>
        public static string AddSign(string s, ref int caretIndex)
        {
            // Text that starts with the negative sign is returned unchanged; otherwise the
            // positive sign is prepended and the caret moves right by its length, e.g. "5" with
            // caret 1 gives "+5" with caret 2.
            if (!IsSubstringMatch(s, 0, NegativeSign))
            {
                var newString = PositiveSign + s;
                caretIndex += PositiveSign.Length;
                return newString;
            }

            return s;
        }

        /// <summary>
        /// Removes all text that would not be allowed in a valid decimal string.
        /// </summary>
        /// <param name="s">The string to operate on.</param>
        /// <param name="caretIndex">Keeps track of caret location.</param>
        /// <returns>Decimal string.</returns>
        public static string GetDecimalString(string s, ref int caretIndex)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }

            var sb = new StringBuilder();
            // The flags let one pass allow at most one leading negative sign and one decimal
            // separator, with no leading zeros.
            var encounteredDecimalPoint = false;
            var encounteredNonZeroInteger = false;
            var encounteredNegativeSign = false;
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];

                if (Char.IsDigit(c))
                {
                    if (!encounteredNonZeroInteger)
                    {
                        // A zero starts the number only when the separator follows it directly:
                        // "007" becomes "7", while "0.5" keeps its zero.
                        if (c != '0' || IsSubstringMatch(s, i + 1, NumberDecimalSeparator))
                        {
                            encounteredNonZeroInteger = true;
                        }
                    }
                    if (encounteredNonZeroInteger)
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        Eat(i, ref caretIndex);
                    }
                }
                else if (!encounteredNonZeroInteger && !encounteredNegativeSign && IsSubstringMatch(s, i, NegativeSign))
                {
                    encounteredNegativeSign = true;
                    sb.Append(NegativeSign);
                }
                else if (!encounteredDecimalPoint && IsSubstringMatch(s, i, NumberDecimalSeparator))
                {
                    encounteredDecimalPoint = true;
                    // When no digit comes before the separator, a zero is inserted, so ".5"
                    // becomes "0.5", and a caret at or after it shifts right by one.
                    if (!encounteredNonZeroInteger)
                    {
                        sb.Append('0');
                        if (caretIndex >= i)
                        {
                            caretIndex += 1;
                        }
                        encounteredNonZeroInteger = true;
                    }
                    sb.Append(NumberDecimalSeparator);
                }
                else
                {
                    Eat(i, ref caretIndex);
                }
            }

            var resultString = sb.ToString();
            // Text with nothing usable, or with only a bare negative sign, collapses to "0" with
            // the caret after it; "abc" and "-" both give this.
            if ((encounteredNegativeSign && resultString.Length == NegativeSign.Length)
                || resultString.Length == 0)
            {
                resultString = "0";
                caretIndex = 1;
            }

            if (caretIndex > resultString.Length)
            {
                caretIndex = resultString.Length;
            }

            return resultString;
        }

        public static string Format(double d, bool isIntegerOnly, bool alwaysShowSign)
        {
            if (isIntegerOnly)
            {
                // Math.Round on a double rounds halves to even, so 2.5 becomes 2.
                d = Math.Round(d);
            }
            string result = d.ToString(System.Globalization.CultureInfo.CurrentUICulture);
            // Zero counts as non-negative here, so with alwaysShowSign it gets the positive sign
            // prepended.
            if (d >= 0 & alwaysShowSign)
            {
                result = PositiveSign + result;
            }
            return result;
        }

        private static bool IsSubstringMatch(string s, int index, string matchString)
        {
            var matchStringLength = matchString.Length;
            if (s.Length >= index + matchStringLength)
            {
                for (var i = 0; i < matchStringLength; i++)
                {
                    if (s[index + i] != matchString[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        private static void Eat(int stringIndex, ref int caretIndex)
        {
            // Removing a character left of the caret moves the caret left by one, e.g. "ab5" with
            // caret 3 ends as "5" with caret 1.
            if (stringIndex < caretIndex && caretIndex > 0)
            {
                caretIndex--;
            }
        }
    }
}
