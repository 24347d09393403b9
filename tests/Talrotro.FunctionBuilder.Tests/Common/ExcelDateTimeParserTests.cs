using System;
using Talrotro.FunctionBuilder.Common.Parsers;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Common
{
    public class ExcelDateTimeParserTests
    {
        [Theory]
        [InlineData("45292", 2024, 1, 1, 0)]
        [InlineData("41639.75", 2013, 12, 31, 18)]
        [InlineData("61", 1900, 3, 1, 0)]
        [InlineData("59", 1900, 2, 28, 0)]     // before the spreadsheet's non-existent 29 Feb 1900
        [InlineData("1", 1900, 1, 1, 0)]
        public void SerialNumbersAreReadAsTheSpreadsheetShowsThem(string text, int year, int month, int day, int hour)
        {
            Assert.True(ExcelDateTimeParser.TryGetExcelDate(text, out var date));
            Assert.Equal(new DateTime(year, month, day, hour, 0, 0), date);
        }

        [Theory]
        [InlineData("60")]
        [InlineData("0")]
        [InlineData("12/31/2013")]
        [InlineData("IBM US Equity")]
        [InlineData(null)]
        public void OtherValuesAreNoDates(string text)
        {
            Assert.False(ExcelDateTimeParser.TryGetExcelDate(text, out _));
        }
    }
}
