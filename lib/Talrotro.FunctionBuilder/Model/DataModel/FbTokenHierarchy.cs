/*
 * Root of a formula tree. Its searches all run over GetAllSubTokens, so they include the root
 * itself and every nested token. The per-flag resets and Dispose go through SetAll, which first
 * collects the matches and then applies the action. Select relies on UnselectAll to keep a single
 * selected token, and UpdatePunctuation rebuilds the punctuation of every function in the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// The root of a formula, with the searches and the resets of the per-token flags that the
    /// processors run over the whole tree.
    /// </summary>
    public class FbTokenHierarchy : FbPartsToken, IFbTokenHierarchy
    {
        /// <summary>A hierarchy holding one function token with an empty function id.</summary>
        public static IFbTokenHierarchy CreateInitializedHierarchyWithFunctionToken()
        {
            // The collection initializer calls Add, so the new function token is adopted by the
            // hierarchy.
            return new FbTokenHierarchy { new FbFunctionToken() };
        }

        public IFbTokenHierarchy ChildHierarchy { get; set; }

        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbTokenHierarchy); }
        }

        public override void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg)
        {
            dispatchee.Receive((IFbTokenHierarchy)this, arg);
        }

        public IFbFunctionToken GetFirstFbFunctionToken()
        {
            return GetTokensOfType<IFbFunctionToken>().FirstOrDefault();
        }

        public IFbTextToken GetIsEditFbToken()
        {
            return GetTokensOfType<IFbTextToken>().FirstOrDefault(t => t.IsEdit);
        }

        public IFbToken GetSelectedFbToken()
        {
            return GetFirstMatchingToken(t => t.IsSelected);
        }

        public IFbToken GetMarkedFbToken()
        {
            return GetFirstMatchingToken(t => t.IsMarked);
        }

        public IEnumerable<IFbToken> GetMatchingTokens(Func<IFbToken, bool> predicate)
        {
            return GetAllSubTokens().Where(predicate).ToList();
        }

        public IEnumerable<T> GetTokensOfType<T>()
        {
            return GetAllSubTokens().OfType<T>().ToList();
        }

        public void InitializeUniqueIdentifiers()
        {
            // Only empty identifiers are replaced, and existing ones keep their values.
            SetAll(t => t.UniqueIdentifier == Guid.Empty, t => t.UniqueIdentifier = Guid.NewGuid());
        }

        public void Select(IFbToken token)
        {
            // All selections are cleared first, so at most this one token stays selected.
            UnselectAll();
            token.IsSelected = true;
        }

        public void UnEditAll()
        {
            SetAll(t => t.IsEdit, t => t.IsEdit = false);
        }

        public void UnFocusAll()
        {
            SetAll(t => t.IsFocus, t => t.IsFocus = false);
        }

        public void UnmarkAll()
        {
            SetAll(t => t.IsMarked, t => t.IsMarked = false);
        }

        public void UnselectAll()
        {
            SetAll(t => t.IsSelected, t => t.IsSelected = false);
        }

        public void UnShowMenuAll()
        {
            SetAll(t => t.IsShowMenu, t => t.IsShowMenu = false);
        }

        public void UpdatePunctuation()
        {
            // This covers every FbFunctionToken in the tree, nested ones included, and the list is
            // taken before any function is changed.
            GetTokensOfType<FbFunctionToken>().ToList().ForEach(f => f.UpdatePunctuation());
        }

        /// <summary>Cuts the parent links inside the tree.</summary>
        public void Dispose()
        {
            // Every descendant loses its parent, while the root's own Parent and all the parts
            // lists stay as they are.
            SetAll(t => t != this, t => t.Parent = null);
        }

        private void SetAll(Func<IFbToken, bool> predicate, Action<IFbToken> action)
        {
            // The matches are collected before the action runs, so actions that clear the tested
            // flag do not disturb the walk.
            GetMatchingTokens(predicate).ToList().ForEach(action);
        }
    }
}
