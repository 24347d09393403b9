/*
 * Offers true and false, in that order, as the fixed list searched for a boolean field's value.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>The values a boolean field is compared with.</summary>
    public class BqlEqualityValuesService : FixedListSearchService
    {
        /// <summary>
        /// Both entries use the default InsertText action.
        /// </summary>
        protected override IEnumerable<KeyDescriptionTuple> CreateEntries()
        {
            yield return Entry("true", "True");
            yield return Entry("false", "False");
        }
    }
}
