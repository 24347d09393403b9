/*
 * Holds the data passed along when an autocomplete entry is selected: the chosen entry, the
 * field's current value, overrides, a format string and the field's data type, all as plain
 * settable properties.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    /// <summary>
    /// Generic Autocomplete Action On Select
    /// </summary>
    public class AutocompleteActionOnSelect : IAutocompleteActionOnSelect
    {
        public KeyDescriptionTuple Selection { get; set; }

        public string CurrentValue { get; set; }

        public IEnumerable<OverrideInfo> Overrides { get; set; }

        public string FormatString { get; set; }

        public FieldDataTypeEnum FieldDataType { get; set; }
    }
}
