/*
 * Holds what an autocomplete selection carries: the chosen key-description pair, the current
 * value, overrides, a format string and the field data type. IAutocomplete.GetActionOnSelect
 * returns one, and IUserActionAnalyzer.CreateUserActionContext takes one.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.UI.UserInput.Interfaces
{
    public interface IAutocompleteActionOnSelect
    {
        KeyDescriptionTuple Selection { get; set; }
        string CurrentValue { get; set; }
        IEnumerable<OverrideInfo> Overrides { get; set; }
        string FormatString { get; set; }
        FieldDataTypeEnum FieldDataType { get; set; }
    }
}
