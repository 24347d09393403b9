using System;
using System.Globalization;

namespace Talrotro.FunctionBuilder.Common.Parsers
{
    /// <summary>Reads the value a spreadsheet gives for a date cell: its serial number, days since 1900 with the time as fraction.</summary>
    public static class ExcelDateTimeParser
    {
        /// <summary>Serial 60 is the spreadsheet's 29 Feb 1900, a day that never was; the serials below it count one more than OLE dates.</summary>
        private const double LeapDay = 60;

        /// <summary>The serial of 31 Dec 9999 plus one day.</summary>
        private const double End = 2958466;

        public static bool TryGetExcelDate(string text, out DateTime date)
        {
            date = default(DateTime);
            double serial;
            if (text == null
                || !double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out serial)
                || serial < 1 || serial >= End || (serial >= LeapDay && serial < LeapDay + 1))
            {
                return false;
            }
            date = DateTime.FromOADate(serial < LeapDay ? serial + 1 : serial);
            return true;
        }
    }
}
