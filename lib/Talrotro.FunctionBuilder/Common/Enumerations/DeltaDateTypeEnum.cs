/*
 * Units of a date delta; Days, value zero, is the default.
 */
namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum DeltaDateTypeEnum
    {
        Days,
        Months,
        Weeks,
        Years
    }
}
