using System;
using Talrotro.FunctionBuilder.Common.Parsers;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Common
{
    public class ExcelDateTimeParserTests
    {
        [Theory]
        [InlineData("41639.75", 2013, 12, 31, 18)]
        [InlineData("59", 1900, 2, 28, 0)]     // before the spreadsheet's non-existent 29 Feb 1900
        public void SerialNumbersAreReadAsTheSpreadsheetShowsThem(string text, int year, int month, int day, int hour)
        {
            Assert.True(ExcelDateTimeParser.TryGetExcelDate(text, out var date));
            Assert.Equal(new DateTime(year, month, day, hour, 0, 0), date);
        }

        [Theory]
        [InlineData("60")]
        [InlineData("0")]
        [InlineData("12/31/2013")]
        [InlineData(null)]
        public void OtherValuesAreNoDates(string text)
        {
            Assert.False(ExcelDateTimeParser.TryGetExcelDate(text, out _));
        }
    }
}
