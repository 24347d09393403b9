using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Errors;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// A node of the token tree the function builder edits. The token view models mirror it and
    /// copy the flags below in both directions.
    /// </summary>
    public interface IFbToken
    {
        Guid UniqueIdentifier { get; set; }

        IFbToken Parent { get; set; }

        string AutomationId { get; set; }

        bool IsSelected { get; set; }

        bool IsEdit { get; set; }

        bool IsFocus { get; set; }

        bool IsShowMenu { get; set; }

        bool IsMarked { get; set; }

        bool IsValueLiteral { get; set; }

        SpecialKeysEnabledFlags SpecialKeysEnabled { get; set; }

        FbTokenExpansionStateEnum TokenExpansionState { get; set; }

        IEnumerable<ErrorInfo> Errors { get; }

        /// <summary>Whether moving by direction may stop on this token.</summary>
        bool IsSelectable { get; }

        /// <summary>Whether the token can be put into edit mode (text tokens).</summary>
        bool IsEditable { get; }

        /// <summary>The token interface the view model factory maps to a view model.</summary>
        Type PrimaryInterfaceType { get; }

        void Dispatch<TArg>(IFbTokenDispatchee<TArg> dispatchee, TArg arg);

        /// <summary>
        /// Down gives the first selectable part; every other direction the selectable peer in the
        /// parent, or null.
        /// </summary>
        IFbToken GetSelectable(FbTokenDirectionEnum direction);

        string GetStringValue();

        /// <summary>This token or its nearest ancestor of type T.</summary>
        T SeekUp<T>();

        T SeekUp<T>(Func<T, bool> predicate);
    }
}
