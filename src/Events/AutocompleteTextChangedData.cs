/*
 * Payload pairing changed autocomplete text with the autocomplete value type it belongs to.
 */
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class AutocompleteTextChangedData
    {
        public AutocompleteValueTypeEnum AutocompleteValueType { get; set; }
        public string AutocompleteText { get; set; }
    }
}
