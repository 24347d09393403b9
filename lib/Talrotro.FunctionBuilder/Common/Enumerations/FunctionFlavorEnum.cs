/*
 * Function flavors; DefaultNoSpecialization has value zero, so an unset field of this type holds
 * it.
 */
namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum FunctionFlavorEnum
    {
        DefaultNoSpecialization,
        BsrchDefault,
        DefaultIntraday,
        DefaultIntradayPeriod,
        DefaultMonthlyYearly,
        FIBsrch,
        Leag,
        NGFLOWBsrch,
        VSLTRXBsrch,
        WEATHERBsrch
    }
}
