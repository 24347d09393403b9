/*
 * Lists the date-entry UIs; DefaultDateUi is zero, so an unset field holds it.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum Date2DisplayUiEnum
    {
        DefaultDateUi,
        PickFromCalendarUi,
        TypeADateUi,
        CalendarOrFiscalPeriodUi,
        DateRelativeToTodayUi,
        DateRelativeToStartDateUi,
        DateRelativeToEndDateUi,
    }
}
