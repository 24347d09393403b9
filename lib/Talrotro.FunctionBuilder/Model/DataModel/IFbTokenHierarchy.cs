using System;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// The root of a formula: function tokens and the text blocks between them.
    /// </summary>
    public interface IFbTokenHierarchy : IFbPartsToken<IFbToken>, IDisposable
    {
        IFbTokenHierarchy ChildHierarchy { get; set; }

        IFbFunctionToken GetFirstFbFunctionToken();

        IFbTextToken GetIsEditFbToken();

        IFbToken GetSelectedFbToken();

        IFbToken GetMarkedFbToken();

        IEnumerable<IFbToken> GetMatchingTokens(Func<IFbToken, bool> predicate);

        IEnumerable<T> GetTokensOfType<T>();

        /// <summary>Gives every token that has none a new identifier.</summary>
        void InitializeUniqueIdentifiers();

        /// <summary>Points every part, at every depth, at the token that holds it.</summary>
        void SetParents();

        /// <summary>Makes <paramref name="token"/> the only selected token.</summary>
        void Select(IFbToken token);

        void UnEditAll();

        void UnFocusAll();

        void UnmarkAll();

        void UnselectAll();

        void UnShowMenuAll();

        /// <summary>Rebuilds the literal tokens (parentheses, quotes, separators) between the parts.</summary>
        void UpdatePunctuation();
    }
}
