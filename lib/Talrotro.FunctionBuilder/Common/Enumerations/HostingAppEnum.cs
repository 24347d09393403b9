/*
 * Host applications; Unknown is the default, while ExampleHost reports Excel.
 */
namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum HostingAppEnum
    {
        Unknown,
        Bb,
        CommandLine,
        CustomModelHost,
        Excel,
        ExcelDesktopAddIn,
        MarketsDesktop,
        TactilePanel,
        Word
    }
}
