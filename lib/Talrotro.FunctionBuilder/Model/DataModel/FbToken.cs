/*
 * Base state shared by every token: an identifier, a parent link, and the flags that selection,
 * editing and focus set. Navigation goes through the parent: GetSelectable asks the parent's parts
 * list for a peer, and SeekUp climbs the Parent chain. Subclasses override the type, the
 * selectability, the dispatch overload and the string value.
 */
using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Errors;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Base of every token: the state the view models copy, the parent link and the walks along it.
    /// A new token has its own unique identifier.
    /// </summary>
    public abstract class FbToken : IFbToken
    {
        protected FbToken()
        {
            // Each new token gets a fresh Guid. The setter lets it be replaced, and
            // FbTokenHierarchy.InitializeUniqueIdentifiers refills only the empty ones.
            UniqueIdentifier = Guid.NewGuid();
        }

        public Guid UniqueIdentifier { get; set; }

        public IFbToken Parent { get; set; }

        public string AutomationId { get; set; }

        public bool IsSelected { get; set; }

        public bool IsEdit { get; set; }

        public bool IsFocus { get; set; }

        public bool IsShowMenu { get; set; }

        public bool IsMarked { get; set; }

        public bool IsValueLiteral { get; set; }

        public SpecialKeysEnabledFlags SpecialKeysEnabled { get; set; }

        public FbTokenExpansionStateEnum TokenExpansionState { get; set; }

        /// <summary>Errors are worked out on the view models; the data tokens carry none.</summary>
        public IEnumerable<ErrorInfo> Errors
        {
            get { return Array.Empty<ErrorInfo>(); }
        }

        public virtual bool IsSelectable
        {
            get { return false; }
        }

        public virtual bool IsEditable
        {
            get { return false; }
        }

        public abstract Type PrimaryInterfaceType { get; }

        public virtual void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg)
        {
            // Subclasses override this with a cast so that the more specific Receive overload is
            // chosen.
            dispatchee.Receive((IFbToken)this, arg);
        }

        public virtual string GetStringValue()
        {
            return string.Empty;
        }

        public virtual IFbToken GetSelectable(FbTokenDirectionEnum direction)
        {
            // Gives null when there is no parent or when the parent is not a parts token.
            return (Parent as IFbPartsToken<IFbToken>)?.GetSelectablePeerOf(this, direction);
        }

        public T SeekUp<T>()
        {
            return SeekUp<T>(t => true);
        }

        public T SeekUp<T>(Func<T, bool> predicate)
        {
            // The walk starts at this token itself, so it may match. With no match it returns
            // default(T), which is null for reference types.
            for (IFbToken token = this; token != null; token = token.Parent)
            {
                if (token is T found && predicate(found))
                {
                    return found;
                }
            }
            return default(T);
        }
    }
}
