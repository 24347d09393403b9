/*
 * Checks that text counts as an external value reference only as the hosting app allows: under
 * Excel a cell address such as A1 does and a security name does not, and under the command line
 * nothing does.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Parsers;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Metadata
{
    public class ExternalValueReferenceParserTests
    {
        [Theory]
        [InlineData("A1", true)]
        [InlineData("IBM US Equity", false)]
        public void CellsAndRangesAreReferences(string text, bool isReference)
        {
            var parser = new ExternalValueReferenceParser { HostingApp = HostingAppEnum.Excel };
            Assert.Equal(isReference, parser.GetIsExternalValueReference(text));
            // the command line has no cells
            parser.HostingApp = HostingAppEnum.CommandLine;
            Assert.False(parser.GetIsExternalValueReference(text));
        }
    }
}
