/*
 * What selecting an autocomplete entry does. KeyDescriptionTuple equality and ordering both
 * include it, so one key may appear once per action. Entries that share a key sort in the order
 * these members are declared.
 */
namespace Talrotro.FunctionBuilder.Common.Tuples
{
    public enum KeyDescriptionActionEnum
    {
        /// <summary>
        /// The first member is zero, so a tuple whose Action is never set holds None.
        /// </summary>
        None,
        AcLiteralValueEditor,
        CalendarPattern,
        DatePattern,
        DeltaHelp,
        Enumerated,
        GetPreviousMonthStart,
        GetPreviousYearStart,
        GetToday,
        GetYesterday,
        InsertText,
        OpenCalendaOrPeriodHelp,
        OpenRelativeToEndDateHelp,
        OpenRelativeToStartDateHelp,
        OpenRelativeToTodayHelp,
        OpenTypeAHelp,
        PickDateFromCalendar,
        ShowBqrWindow,
        UseKey,
        UseKeyAndOverrideAction,
        AutocompleteText,
        StateMoveNext,

        // The list's literal value editor item is made as AcLiteralValueEditor and looked for as TripleQuoteEditor.
        TripleQuoteEditor = AcLiteralValueEditor
    }
}
