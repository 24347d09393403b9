using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>
    /// What the predicate editor offers where the caret is on no element: a logical operator that
    /// moves on to a next term (preselected while the predicate is valid), or a new group.
    /// </summary>
    public class BqlDefaultValuesService : FixedListSearchService
    {
        protected override IEnumerable<KeyDescriptionTuple> CreateEntries()
        {
            yield return Entry("AND", "Add a term that must also hold", KeyDescriptionActionEnum.StateMoveNext);
            yield return Entry("OR", "Add a term that may hold instead", KeyDescriptionActionEnum.StateMoveNext);
            yield return Entry("(", "Start a group of terms");
        }
    }
}
