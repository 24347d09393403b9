using Talrotro.Util;
using System.Drawing;
using System;

namespace Talrotro.FunctionBuilder.UI.Parser.ExpressionParser2
{
    /// <summary>
    /// Shim class containing range calculation extensions for Talrotro.Util.ExcelAddress type
    /// </summary>
    public static class ExcelAddressExtensions
    {
        /// <summary>
        /// Calculate number of columns in this address as appears on screen.
        /// Result is always > 0
        /// </summary>
        public static int ColumnCount( this ExcelAddress excelAddress )
        {
            // The count includes both ends: columns 2 to 4 give 4 - 2 + 1 = 3. The result is only
            // positive when the second column is not before the first.
            return excelAddress.Column2Num - excelAddress.ColumnNum + 1;
        }
        /// <summary>
        /// Calculate Row count in this address as appears on screen.
        /// Result is always > 0
        /// </summary>
        public static int RowCount( this ExcelAddress excelAddress )
        {
            // Rows 5 to 5 give 5 - 5 + 1 = 1.
            return excelAddress.Row2Num - excelAddress.RowNum + 1;
        }
        /// <summary>
        /// Calculate range size (width, height) in this address as appears on screen.
        /// Both number in Size are always > 0
        /// </summary>
        public static Size RangeSize( this ExcelAddress excelAddress )
        {
            return new Size( excelAddress.ColumnCount(), excelAddress.RowCount() );
        }

        /// <summary>
        /// True only when the address spans more than one row or more than one column: "A1:A3" is a
        /// range, while "A1" and "A1:A1" are not. Null, unparseable text or a parser exception give
        /// false.
        /// </summary>
        public static bool IsExcelRange( string s )
        {
            if ( s != null )
            {
                s = s.Trim();
                try
                {
                    if ( ExcelAddress.TryParse( s, out var excelAddress, false ) )
                    {
                        return string.IsNullOrWhiteSpace( excelAddress.Row2 ) == false && excelAddress.Row != excelAddress.Row2
                            || string.IsNullOrWhiteSpace( excelAddress.Column2 ) == false && excelAddress.Column != excelAddress.Column2;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// The address is returned whenever parsing succeeds, even for a single cell, so it can be
        /// non-null while the result is false.
        /// </summary>
        public static bool IsExcelRange( this string s, out ExcelAddress rangeCellAddress )
        {
            if ( s != null )
            {
                s = s.Trim();
                try
                {
                    if ( ExcelAddress.TryParse( s, out var excelAddress, false ) )
                    {
                        rangeCellAddress = excelAddress;
                        return string.IsNullOrWhiteSpace( excelAddress.Row2 ) == false && excelAddress.Row != excelAddress.Row2
                            || string.IsNullOrWhiteSpace( excelAddress.Column2 ) == false && excelAddress.Column != excelAddress.Column2;
                    }
                }
                catch { }
            }
            rangeCellAddress = null;
            return false;
        }
    }
}
