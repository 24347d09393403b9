/*
 * Lists the items of a date selection, with None at zero for an unset value.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum DateSelectionItemEnum
    {
        None,
        Fiscal,
        Calendar,
        Back,
        Quarter,
        SemiAnnualPeriod,
        Year,
        Actual,
        Day, 
        Week,
        Month
    }
}
