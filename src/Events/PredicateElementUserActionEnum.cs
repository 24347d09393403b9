/*
 * Names the user actions a predicate element reports: Up, Down, Shift+Tab and accepting
 * autocomplete.
 */
namespace Talrotro.FunctionBuilder.UI.Events
{
    public enum PredicateElementUserActionEnum
    {
        None,
        Up,
        Down,
        ShiftTab,
        AcceptAutocomplete,
    }
}
