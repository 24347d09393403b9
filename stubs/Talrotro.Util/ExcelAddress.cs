// Stands in for Talrotro.Util's ExcelAddress: an A1-style cell reference or range with its `$` anchors.
using System.Text;
using System.Text.RegularExpressions;

namespace Talrotro.Util
{
    /// <summary>
    /// A cell ("B$7", "Sheet1!$A$1") or a range ("A1:C3"). The anchors of the first cell are the
    /// address's; ToString writes both cells of a range with the anchors it is given.
    /// </summary>
    public class ExcelAddress
    {
        private const int MaxColumn = 16384, MaxRow = 1048576;

        private static readonly Regex Pattern = new Regex(
            @"^(?<sheet>.+!)?(?<fc>\$?)(?<c>[A-Z]{1,3})(?<fr>\$?)(?<r>[1-9][0-9]{0,6})(:\$?(?<c2>[A-Z]{1,3})\$?(?<r2>[1-9][0-9]{0,6}))?$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private string _sheet;

        public string Column { get; private set; }
        public string Row { get; private set; }
        /// <summary>Null for a single cell.</summary>
        public string Column2 { get; private set; }
        /// <summary>Null for a single cell.</summary>
        public string Row2 { get; private set; }
        public bool FixCol { get; private set; }
        public bool FixRow { get; private set; }

        public int ColumnNum
        {
            get { return ToColumnNumber(Column); }
        }

        public int RowNum
        {
            get { return int.Parse(Row); }
        }

        public int Column2Num
        {
            get { return Column2 == null ? ColumnNum : ToColumnNumber(Column2); }
        }

        public int Row2Num
        {
            get { return Row2 == null ? RowNum : int.Parse(Row2); }
        }

        /// <summary>
        /// Reads a cell or, unless <paramref name="singleCell"/> is set, a range. Columns run to XFD and
        /// rows to 1048576; anything else gives false.
        /// </summary>
        public static bool TryParse(string s, out ExcelAddress excelAddress, bool singleCell)
        {
            excelAddress = null;
            var match = Pattern.Match(s?.Trim() ?? string.Empty);
            if (!match.Success || (singleCell && match.Groups["c2"].Success))
            {
                return false;
            }
            var address = new ExcelAddress
            {
                _sheet = match.Groups["sheet"].Value,
                Column = match.Groups["c"].Value.ToUpperInvariant(),
                Row = match.Groups["r"].Value,
                FixCol = match.Groups["fc"].Length > 0,
                FixRow = match.Groups["fr"].Length > 0,
            };
            if (match.Groups["c2"].Success)
            {
                address.Column2 = match.Groups["c2"].Value.ToUpperInvariant();
                address.Row2 = match.Groups["r2"].Value;
            }
            if (address.Column2Num > MaxColumn || address.ColumnNum > MaxColumn || address.Row2Num > MaxRow || address.RowNum > MaxRow)
            {
                return false;
            }
            excelAddress = address;
            return true;
        }

        /// <summary>
        /// Cycles the anchors as a spreadsheet's F4 key does: A1, $A$1, A$1, $A1, then A1 again.
        /// </summary>
        public void DoExcelF4Key()
        {
            if (FixRow == FixCol)
            {
                FixRow = true;
                FixCol = !FixCol;
            }
            else
            {
                FixRow = false;
                FixCol = !FixCol;
            }
        }

        public string ToString(bool fixRow, bool fixCol)
        {
            var sb = new StringBuilder(_sheet);
            Append(sb, Column, Row, fixRow, fixCol);
            if (Column2 != null)
            {
                Append(sb.Append(':'), Column2, Row2, fixRow, fixCol);
            }
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, string column, string row, bool fixRow, bool fixCol)
        {
            sb.Append(fixCol ? "$" : "").Append(column).Append(fixRow ? "$" : "").Append(row);
        }

        private static int ToColumnNumber(string column)
        {
            var result = 0;
            foreach (var c in column)
            {
                result = result * 26 + (c - 'A' + 1);
            }
            return result;
        }
    }
}
