/*
 * Names the actions a predicate element's autocomplete can request, including enabling or
 * disabling save.
 */
namespace Talrotro.FunctionBuilder.UI.Events
{
    public enum PredicateElementAutocompleteActionEnum
    {
        None,
        SetTokenFromAutocomplete,
        EnableSave,
        DisableSave
    }
}
