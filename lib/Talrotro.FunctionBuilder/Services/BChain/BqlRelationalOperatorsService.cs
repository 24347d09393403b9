/*
 * Offers the six relational operators as a fixed searchable list, each inserted as text.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>The relational operators of a predicate term.</summary>
    public class BqlRelationalOperatorsService : FixedListSearchService
    {
        protected override IEnumerable<KeyDescriptionTuple> CreateEntries()
        {
            // Searching '=' finds no exact key, lists '==' first by its start, then '!=', '<=' and
            // '>=' by containment.
            yield return Entry("==", "Equal to");
            yield return Entry("!=", "Not equal to");
            yield return Entry("<", "Less than");
            yield return Entry("<=", "Less than or equal to");
            yield return Entry(">", "Greater than");
            yield return Entry(">=", "Greater than or equal to");
        }
    }
}
