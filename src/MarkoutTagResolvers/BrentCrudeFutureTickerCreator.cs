/*
 * Builds a ticker from "CO", a month letter and the last digit of a year. It always uses the
 * calendar month after the current local month.
 */
using System;
using System.Linq;
using System.Text;

namespace Talrotro.FunctionBuilder.UI.MarkoutTagResolvers
{
    public class BrentCrudeFutureTickerCreator
    {
        /// <summary>
        /// There are twelve letters, one per month with January first, indexed by month - 1.
        /// </summary>
        private static char[] MonthChars = new char[] { 'F', 'G', 'H', 'J', 'K', 'M', 'N', 'Q', 'U', 'V', 'X', 'Z' };
        public string CreateTicker()
        {
            StringBuilder sb = new StringBuilder("CO");

            DateTime dt = DateTime.Now;
            int month = dt.Month;
            int year = dt.Year;
            // December rolls over to January of the next year. So December of a year ending in 9
            // gives month 1 and a year ending in 0, producing "COF0".
            if (month < 12)
            {
                month++;
            }
            else
            {
                month = 1;
                year++;
            }
            sb.Append(MonthChars[month - 1]);
            sb.Append(year.ToString().Last());

            return sb.ToString();
        }
    }
}
