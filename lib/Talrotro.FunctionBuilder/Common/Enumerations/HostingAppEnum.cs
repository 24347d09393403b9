namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum HostingAppEnum
    {
        Bb,
        CommandLine,
        CustomModelHost,
        Excel,
        ExcelDesktopAddIn,
        MarketsDesktop,
        TactilePanel,
        Unknown,
        Word
    }
}
