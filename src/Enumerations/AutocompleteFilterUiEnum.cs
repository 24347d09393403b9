/*
 * Chooses whether autocomplete shows no filter UI or a parameter-id filter.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum AutocompleteFilterUiEnum
    {
        AcFilterUiNone,
        AcFilterUiParameterId
    }
}
