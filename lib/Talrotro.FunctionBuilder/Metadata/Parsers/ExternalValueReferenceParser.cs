using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.Util;

namespace Talrotro.FunctionBuilder.Metadata.Parsers
{
    /// <summary>
    /// References are written A1-style ("B7", "$A$1", "Sheet1!A1:C3") in every host that has cells;
    /// the command line has none.
    /// </summary>
    public class ExternalValueReferenceParser : IExternalValueReferenceParser
    {
        public HostingAppEnum HostingApp { get; set; }

        public bool GetIsExternalValueReference(string text)
        {
            ExcelAddress address;
            return HostingApp != HostingAppEnum.CommandLine && ExcelAddress.TryParse(text, out address, false);
        }
    }
}
