/*
 * Offers AND and OR as a fixed searchable list; unlike the default-values list, neither entry
 * moves on to a next term.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>The logical operators that join predicate terms.</summary>
    public class BqlLogicalOperatorsService : FixedListSearchService
    {
        protected override IEnumerable<KeyDescriptionTuple> CreateEntries()
        {
            yield return Entry("AND", "Both terms must hold");
            yield return Entry("OR", "Either term must hold");
        }
    }
}
