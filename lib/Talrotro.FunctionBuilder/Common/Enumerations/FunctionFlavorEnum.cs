namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum FunctionFlavorEnum
    {
        BsrchDefault,
        DefaultIntraday,
        DefaultIntradayPeriod,
        DefaultMonthlyYearly,
        DefaultNoSpecialization,
        FIBsrch,
        Leag,
        NGFLOWBsrch,
        VSLTRXBsrch,
        WEATHERBsrch
    }
}
