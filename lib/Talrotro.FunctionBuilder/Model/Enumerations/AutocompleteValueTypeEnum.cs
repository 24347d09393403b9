/*
 * Autocomplete value kinds; an unset field holds Date, not None.
 */
namespace Talrotro.FunctionBuilder.Model.Enumerations
{
    public enum AutocompleteValueTypeEnum
    {
        Date,
        FunctionNames,
        FunctionOptions,
        None,
        ParameterNames
    }
}
