/*
 * Checks date strings. ValidateAbsoluteDateString accepts only the exact forms yyyy-MM-dd or
 * yyyy/MM/dd, parsed with en-US rules, and requires a zero time of day. ValidateRelativeDateString
 * accepts an optional sign, one to four digits and one uppercase letter from D, W, M, Y, S or Q,
 * so "+12M" passes and "12m" fails.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Talrotro.FunctionBuilder.UI.Controls.BChain
{
    public static class DateStringValidator
    {
        private static readonly CultureInfo CultureInfoEnUs = new CultureInfo("en-US");
        private static readonly string[] ValidDateFieldValueFormats = { "yyyy-MM-dd", "yyyy/MM/dd" };

        public static bool ValidateAbsoluteDateString(string fieldValue)
        {
            DateTime result;
            return DateTime.TryParseExact(
                fieldValue,
                ValidDateFieldValueFormats,
                CultureInfoEnUs,
                DateTimeStyles.None,
                out result) && result.TimeOfDay == TimeSpan.Zero;
        }

        public static bool ValidateRelativeDateString(string fieldValue)
        {
            var regex = new Regex(@"^[-+]{0,1}\d{1,4}[DWMYSQ]$");
            return regex.IsMatch(fieldValue);
        }
    }
}
