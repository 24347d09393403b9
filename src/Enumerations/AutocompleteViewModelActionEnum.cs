/*
 * Lists the actions the autocomplete view model can be asked to take, from list navigation and
 * toggles to switching which display or editor is shown.
 * IModelMetadataHelper.GetAutocompleteViewModelAction returns one of these for an edit token.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum AutocompleteViewModelActionEnum
    {
        /// <summary>
        /// None is zero, so an unset field of this type means no action.
        /// </summary>
        None,
        MoveUp,
        MoveDown,
        Update,
        EditContextChanged,
        SelectUniverseFunction,
        ToggleAutocomplete,
        ToggleInsideAutocomplete,
        ToggleShowMore,
        ShowCalendar,
        ShowDateSelection,
        ShowInactive,
        ShowList,
        ShowFunctionList,
        ShowFieldList, 
        ShowDefaultDateUi,
        ShowPickFromCalendar,
        ShowTypeADate,
        ShowCalendarOrFiscalPeriod,
        ShowDateRelativeToToday,
        ShowDateRelativeToStartDate,
        ShowDateRelativeToEndDate,
        ShowDeltaDate,
        ShowParameterIdList,
        ShowDerivativeIdentifierUi,
        ToggleLiteralValueEditor,
        ShowBqrWindowEditor,
        ShowExtendedDescription,
        ShowBqlPredicateUi,
    }
}
