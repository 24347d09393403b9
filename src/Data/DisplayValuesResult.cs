/*
 * Bundles the outcome of an autocomplete value lookup: the value type, key and description pairs,
 * a ticker, display text and two flags.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Data
{
    public class DisplayValuesResult
    {
        public AutocompleteValueTypeEnum AutocompleteValueType { get; set; }
        /// <summary>
        /// The class sets no default, so this is null unless assigned.
        /// </summary>
        public IEnumerable<KeyDescriptionTuple> KeyDescriptionTuples { get; set; }
        public string SecurityTicker { get; set; }
        public bool IsDefaultResults { get; set; }
        public bool InhibitAcLiteralValueEditor { get; set; }
        public string DisplayText { get; set; }
    }
}
