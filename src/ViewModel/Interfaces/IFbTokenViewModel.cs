using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ViewModel.Factories;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using DependencyAttribute = Unity.DependencyAttribute;
using Microsoft.Practices.Prism.Events;
using Unity;
using System;
using System.ComponentModel;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Errors;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Base token view model; the view binds to it through INotifyPropertyChanged and it must be
    /// disposed.
    /// </summary>
    public interface IFbTokenViewModel : IBaseViewModel, INotifyPropertyChanged, IDisposable
    {
        // General properties
        [Dependency]
        IFbLogger Logger { get; set; }

        /// <summary>
        /// Injected by Unity and used for Prism events.
        /// </summary>
        [Dependency]
        IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Injected factory used to create child token view models.
        /// </summary>
        [Dependency]
        FbTokenViewModelFactory Factory { get; set; }

        // unique identifier - for now, do not allow set access as its problematic in FbParameterToken when delegating to ParameterValueToken
        Guid UniqueIdentifier { get; }

        // Hierarchy and State
        IFbTokenViewModel Parent { get; set; }

        /// <summary>
        /// Only one token should be in edit mode at a time; see UnEditAll.
        /// </summary>
        bool IsEdit { get; set; }              // token is in 'edit' mode, enabling the editor for its type as a focus indicator 

        /// <summary>
        /// Containers use this in place of IsEdit.
        /// </summary>
        bool IsSelected { get; set; }          // when token is selected it will indicate such, also is sometimes interchangeable with IsEdit when edit mode not relevant, i.e. is like a container or other unique token object

        /// <summary>
        /// When the token is not in edit mode, this may mark the focus.
        /// </summary>
        bool IsFocus { get; set; }             // when a token is not in edit mode, this may indicate the 'focus'

        // return the matrix of enable special keys
        SpecialKeysEnabledFlags SpecialKeysEnabled { get; set; }

        // token is part of a multi-select operation
        bool IsMarked { get; set; }

        /// <summary>
        /// Whether the token is shown collapsed or expanded.
        /// </summary>
        FbTokenExpansionStateEnum TokenExpansionState { get; set; }

        // Content
        string Content { get; set; }           // either text content in token edit mode, or string representation generate via converter. Handle whatever you need to that works for your token in the CONTENT property.

        // on-the-fly text display
        string AutomationId { get; set; }

        // Error handling
        bool HasError { get; set; }
        /// <summary>
        /// Collects errors from lower in the hierarchy, so a parent shows its children's failures.
        /// </summary>
        ObservableCollection<ErrorInfo> Errors { get; set; }    // list of all errors from lower parts of hierarchy
        /// <summary>
        /// Error message shown for this token.
        /// </summary>
        string ErrorText { get; set; }

        // show menu
        bool IsShowMenu { get; set; }

        // Other
        bool HasContent { get; }                      // user has put at leat one non-whitespace character in edit mode and its either not a placeholder token or its an empty placeholder so it can serve as an edit placeholder

        // methods

        // make sure the view element that this token instantiates can request focus
        void DoRequestFocus();

        // simulates entering the token editor
        void DoSimulateEnterEvent(SimulateEnterEventArgs eventArgs);

        // visitor pattern for handling view models
        // Signature: return true to continue visiting, or false to stop.
        // If you need to pass context info, preset it prior to accepting, as for example, you might do with the hierarchy view model by assigning it to the hierarchy.Parent prior to entering first accept member.
        bool Accept(Func<IFbTokenViewModel, bool> visitor);

        /// <summary>
        /// Sets the Parent links below parent; call it after a tree is built or rebuilt.
        /// </summary>
        void BuildParentHierarchy(IFbTokenViewModel parent);

        // returns all tokens at or deeper in hierarchy
        IEnumerable<IFbTokenViewModel> EnumerateTokens();

        //  returns the ultimate parent - by traversing the parents of this token's parent
        IFbTokenViewModel GetUltimateParent();

        // returns the first instance that it finds as somewhere up its chain - might not be immediate parent
        T GetParentOfType<T>();

        /// <summary>
        /// Replaces this token's errors with the given list.
        /// </summary>
        void SetErrors(IEnumerable<ErrorInfo> errorInfos);

        /// <summary>
        /// Loads state from a model token.
        /// </summary>
        void GetValuesFrom(IFbToken fbToken);
        /// <summary>
        /// Writes state back to a model token; the reverse of GetValuesFrom.
        /// </summary>
        void SetValuesTo(IFbToken fbToken);
    }
}
