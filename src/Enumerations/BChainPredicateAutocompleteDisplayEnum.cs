/*
 * Names which autocomplete display a chain predicate element shows: none, a list, or a date.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum BChainPredicateAutocompleteDisplayEnum
    {
        None,
        AutocompleteList,
        Date,
    }
}
