using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// A token made of an ordered list of part tokens. Adding or inserting a part makes this token
    /// its parent; removing it clears that link.
    /// </summary>
    public interface IFbPartsToken<T> : IList<T>, IFbToken
    {
        /// <summary>This token and all its descendants, depth first.</summary>
        IEnumerable<IFbToken> GetAllSubTokens();

        IFbToken GetFirstMatchingToken(Func<IFbToken, bool> predicate);

        /// <summary>The nearest selectable part beside <paramref name="token"/> in the direction.</summary>
        IFbToken GetSelectablePeerOf(IFbToken token, FbTokenDirectionEnum direction);
    }
}
