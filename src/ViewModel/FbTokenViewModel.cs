/*
 * Abstract base for token view models. It holds UI state flags that raise PropertyChanged only on
 * real changes, receives its container, logger, event aggregator and factory by Unity property
 * injection, and links to a Parent so code can walk up the tree. GetValuesFrom copies state from a
 * data IFbToken and fixes the token's unique identifier on first load. SetValuesTo writes that
 * state back and clears the one-shot IsMarked flag. Replacing the Errors collection through
 * SetErrors recomputes HasError and ErrorText. Accept, which only visits this token in the base,
 * supports tree-wide walks such as EnumerateTokens.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;

    using Talrotro.FunctionBuilder.Common.Enumerations;
    using Talrotro.FunctionBuilder.Common.Logging;
    using Talrotro.FunctionBuilder.Model.DataModel;
    using Talrotro.FunctionBuilder.Model.Enumerations;
    using Talrotro.FunctionBuilder.UI.Events;
    using Talrotro.FunctionBuilder.UI.UserInput;
    using Talrotro.FunctionBuilder.UI.ViewModel.Factories;
    using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

    using Microsoft.Practices.Prism;
    using Microsoft.Practices.Prism.Events;
    using Unity;

    using EventArgs = System.EventArgs;
    using ErrorInfo = Talrotro.FunctionBuilder.Common.Errors.ErrorInfo;
    using System.ComponentModel;

    /// <summary>
    /// FbToken ViewModel base.
    /// </summary>
    public abstract class FbTokenViewModel : BaseViewModel, IFbTokenViewModel
    {
        //------------------------- Interface members

        //------------------------ Public Events

        public EventHandler<EventArgs> RequestFocusEvent;

        /// <summary>
        /// Raised by DoSimulateEnterEvent with the arguments its caller supplies.
        /// </summary>
        public EventHandler<SimulateEnterEventArgs> SimulateEnterEvent;

        //------------------------- MEMBERS

        private Guid _uniqueIdentifier = Guid.Empty;

        /// <summary>
        /// Backing fields for the [Dependency] properties. Unity fills them during build-up, after
        /// the constructor has run, so the constructor cannot use them.
        /// </summary>
        private IUnityContainer _container;

        private IFbLogger _logger;

        private IEventAggregator _eventAggregator;

        private FbTokenViewModelFactory _factory;

        /// <summary>
        /// Is the token being edited
        /// </summary>
        private bool _isEdit = false;

        /// <summary>
        /// Is the token selected
        /// </summary>
        private bool _isSelected = false;

        /// <summary>
        /// Is the token in focus
        /// </summary>
        private bool _isFocus = false;

        /// <summary>
        /// Special key action flags
        /// </summary>
        private SpecialKeysEnabledFlags _specialKeysEnabled = SpecialKeysEnabledFlags.None;

        /// <summary>
        /// New tokens start Unexpanded until GetValuesFrom copies a state from data.
        /// </summary>
        private FbTokenExpansionStateEnum _tokenExpansionState = FbTokenExpansionStateEnum.Unexpanded;
        /// <summary>
        /// HasError and ErrorText are not set independently; DeriveErrorInfo recomputes both from
        /// _errors.
        /// </summary>
        private bool _hasError = false;
        private string _errorText;
        private bool _isShowMenu = false;
        private ObservableCollection<ErrorInfo> _errors;

        /// <summary>
        /// Errors is never null after construction, so SetErrors and DeriveErrorInfo can run
        /// without a null check.
        /// </summary>
        public FbTokenViewModel()
        {
            Errors = new ObservableCollection<ErrorInfo>();
        }

        /// <summary>
        /// Injected with the Unity container during construction via the
        /// Unity Build Up process.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            get
            {
                return _container;
            }
            set
            {
                // Every setter here returns early on an equal value, so bindings are notified only
                // when something really changes.
                if (_container == value)
                {
                    return;
                }

                _container = value;

                OnPropertyChanged("Container");
            }
        }

        [Dependency]
        public IFbLogger Logger
        {
            get
            {
                return _logger;
            }
            set
            {
                if (_logger == value)
                {
                    return;
                }

                _logger = value;

                OnPropertyChanged("Logger");
            }
        }

        /// <summary>
        /// Injected with the Prism EventAggregator during construction via the
        /// Unity Build Up process.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator
        {
            get
            {
                return _eventAggregator;
            }
            set
            {
                if (_eventAggregator == value)
                {
                    return;
                }

                _eventAggregator = value;

                OnPropertyChanged("EventAggregator");
            }
        }

        [Dependency]
        public FbTokenViewModelFactory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if (_factory == value)
                {
                    return;
                }

                _factory = value;

                OnPropertyChanged("Factory");
            }
        }

        /// <summary>
        /// A unique identifier particularly helpful when realized and virtualized
        /// ObservableCollections of heterogenous tokens need to be identified.
        /// </summary>
        public Guid UniqueIdentifier
        {
            // Read-only. Only GetValuesFrom assigns it, and Guid.Empty means no data token has
            // been loaded yet.
            get { return _uniqueIdentifier; }
        }

        /// <summary>
        /// The token's parent token
        /// </summary>
        public IFbTokenViewModel Parent { get; set; }

        /// <summary>
        /// Is the token being edited
        /// </summary>
        public bool IsEdit
        {
            get
            {
                return _isEdit;
            }

            set
            {
                if (_isEdit == value)
                {
                    return;
                }

                _isEdit = value;
                OnPropertyChanged("IsEdit");
            }
        }

        /// <summary>
        /// Is the token selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Is the token in focus
        /// </summary>
        public bool IsFocus
        {
            get
            {
                return _isFocus;
            }

            set
            {
                if (_isFocus == value)
                {
                    return;
                }

                _isFocus = value;
                OnPropertyChanged("IsFocus");
            }
        }

        /// <summary>
        /// Special key action flags
        /// </summary>
        public SpecialKeysEnabledFlags SpecialKeysEnabled
        {
            get
            {
                return _specialKeysEnabled;
            }

            set
            {
                if (_specialKeysEnabled == value)
                {
                    return;
                }

                _specialKeysEnabled = value;
                OnPropertyChanged("SpecialKeysEnabled");
            }
        }

        /// <summary>
        /// Plain flag with no change notification. GetDataModel in the hierarchy view model sets
        /// it, and SetValuesTo copies it out and then clears it.
        /// </summary>
        public bool IsMarked { get; set; }

        /// <summary>
        /// The token expansion state
        /// </summary>
        public FbTokenExpansionStateEnum TokenExpansionState
        {
            get
            {
                return _tokenExpansionState;
            }

            set
            {
                if (_tokenExpansionState == value)
                {
                    return;
                }

                _tokenExpansionState = value;
                OnPropertyChanged("TokenExpansionState");
            }
        }

        /// <summary>
        /// The token's Content, or the text to display in the UI
        /// </summary>
        public string Content { get; set; }

        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                if (_hasError == value)
                {
                    return;
                }

                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                // Ordinal comparison; two nulls count as equal, so no notification is raised.
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Is the show menu flag set.
        /// </summary>
        public bool IsShowMenu
        {
            get
            {
                return _isShowMenu;
            }

            set
            {
                if (_isShowMenu == value)
                {
                    return;
                }

                _isShowMenu = value;
                OnPropertyChanged("IsShowMenu");
            }
        }

        public bool IsInParameterHierarchy
        {
            get
            {
                // Computed on every read: true when any ancestor is an FbParameterTokenViewModel
                // or a subclass of it.
                return GetIsOrHasParentOfType(typeof(FbParameterTokenViewModel));
            }

            set
            {
                // DEACTIVATION
                if (IsInParameterHierarchy == value)
                {
                    return;
                }

                OnPropertyChanged("IsInParameterHierarchy");
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _automationId = "";
        public string AutomationId
        {
            get
            {
                return _automationId;
            }

            set
            {
                if (string.Equals(_automationId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _automationId = value;
                OnPropertyChanged("AutomationId");
            }
        }

        //========================= PUBLIC METHODS =======================

        public virtual bool HasContent
        {
            get
            {
                // The base reports no content; subclasses can override.
                return false;
            }
        }

        /// <summary>
        /// Errors for this token
        /// </summary>
        public ObservableCollection<ErrorInfo> Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                if (_errors == value)
                {
                    return;
                }

                _errors = value;
                OnPropertyChanged("Errors");
            }
        }

        //========================= PUBLIC METHODS =======================

        public void SendUserActionSynchronous(UserActionData userActionData)
        {
            // Passes this token's injected EventAggregator, which is null if build-up has not run.
            UserActionSender.SendUserActionSynchronous(EventAggregator, userActionData);
        }

        /// <summary>
        /// Requests focus for a FfToken.
        /// </summary>
        /// <remarks>
        /// The event is not strictly necessary. This ViewModel could simply call back directly into the
        /// view that manages this ViewModel or the ViewModel that owns this instance.  It is used to
        /// remove direct lateral dependencies.
        /// </remarks>
        public void DoRequestFocus()
        {
            // Focus is set before the event is raised, so handlers already see IsFocus as true.
            IsFocus = true;

            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from leaving a null delegate to invoke.
            var handler = RequestFocusEvent;

            if (handler != null)
            {
                handler.GetInvocationList();
                handler(this, new EventArgs());
            }
        }

        public void DoSimulateEnterEvent(SimulateEnterEventArgs eventArgs)
        {
            var handler = SimulateEnterEvent;

            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        public virtual bool Accept(Func<IFbTokenViewModel, bool> visitor)
        {
            // The base visits only this token and returns the visitor's result. Tokens with
            // children can override it to visit more.
            return visitor(this);
        }

        public virtual void BuildParentHierarchy(IFbTokenViewModel parent)
        {
            // The base only stores the link; it has no children to pass the parent on to.
            Parent = parent;
        }

        /// <summary>
        /// Returns all non-exclusive FbTokenViewModel tokens, which is this token
        /// plus any descendants (e.g. a FbTokenViewModel and subclasses)
        /// </summary>
        public IEnumerable<IFbTokenViewModel> EnumerateTokens()
        {
            // The list is filled eagerly, so callers get a snapshot of the tokens visited at call
            // time.
            var tokens = new List<IFbTokenViewModel>();

            Accept(
                t =>
                    {
                        tokens.Add(t);
                        return true;
                    });

            return tokens.AsEnumerable();
        }

        public IFbTokenViewModel GetUltimateParent()
        {
            // Starts at this token, so calling this on a root returns the root itself.
            IFbTokenViewModel pTokenView = this;

            // Walks Parent links until one is null. The loop ends only if the chain has no cycle.
            while (pTokenView.Parent != null)
            {
                pTokenView = pTokenView.Parent;
            }

            return pTokenView;
        }

        public bool GetIsOrHasParentOfType(Type t)
        {
            // The walk starts at Parent, so this token's own type is never tested.
            IFbTokenViewModel pTokenView = Parent;

            while (pTokenView != null)
            {
                // Matches when the ancestor's own type is t or derives from t.
                if (t.IsAssignableFrom(pTokenView.GetType()))
                {
                    return true;
                }

                pTokenView = pTokenView.Parent;
            }

            return false;
        }

        public T GetParentOfType<T>()
        {
            IFbTokenViewModel pTokenView = Parent;

            while (pTokenView != null)
            {
                if (pTokenView is T)
                {
                    return (T)pTokenView;
                }

                pTokenView = pTokenView.Parent;
            }

            // Returns default(T), which is null for reference types, when no ancestor matches.
            return default(T);
        }

        public void ForceTextValuePropagationInEditToken()
        {
            // Only a root that implements IFbPartsTokenViewModel is searched; otherwise nothing
            // happens.
            var ultimateParent = GetUltimateParent() as IFbPartsTokenViewModel;

            if (ultimateParent != null)
            {
                // The first token with IsEdit set is taken. If it is not an FbTextTokenViewModel,
                // the cast yields null and no text is moved.
                var editToken = ultimateParent.GetFirstMatchingToken(t => t.IsEdit) as FbTextTokenViewModel;

                // Pending text-box text is pushed into Text only when it is not blank and differs.
                // For example, Text "a" with box text "ab" becomes "ab", while box text "  "
                // leaves Text as "a".
                if (editToken != null && editToken.TextBoxState != null && !String.IsNullOrWhiteSpace(editToken.TextBoxState.Text)
                    && !string.Equals(editToken.Text, editToken.TextBoxState.Text))
                {
                    editToken.Text = editToken.TextBoxState.Text;
                }
            }
        }

        public virtual void SetErrors(IEnumerable<ErrorInfo> errorInfos)
        {
            // Clear followed by AddRange replaces the contents while keeping the same collection
            // instance. Bindings to Errors therefore stay attached.
            Errors.Clear();
            Errors.AddRange(errorInfos);

            // HasError and ErrorText must be recomputed after the replacement, or they would
            // describe the old errors.
            DeriveErrorInfo();
        }

        //-------------------------- Derived updates

        public virtual void GetValuesFrom(IFbToken fbToken)
        {
            // Don't allow changing the unique identifier of an existing token:
            if (UniqueIdentifier != Guid.Empty)
            {
                // Once a token has an identifier, loading data that carries a different Guid
                // throws. A token still at Guid.Empty accepts any identifier.
                if (!UniqueIdentifier.Equals(fbToken.UniqueIdentifier))
                {
                    throw new InvalidOperationException("The GetValuesFrom method should not be called on a token with a different unique identifier.");
                }
            }

            _uniqueIdentifier = fbToken.UniqueIdentifier;

            IsEdit = fbToken.IsEdit;
            IsSelected = fbToken.IsSelected;
            IsFocus = fbToken.IsFocus;
            SpecialKeysEnabled = fbToken.SpecialKeysEnabled;
            TokenExpansionState = fbToken.TokenExpansionState;
            IsShowMenu = fbToken.IsShowMenu;
            AutomationId = fbToken.AutomationId;
            // Errors are replaced through SetErrors, so HasError and ErrorText are updated with
            // them.
            SetErrors(fbToken.Errors);

            // Subclass hook that runs only after all base values have been copied.
            SetDerivedPropertyValues();
        }

        public virtual void SetValuesTo(IFbToken fbToken)
        {
            // Writes Guid.Empty if this token was never loaded.
            fbToken.UniqueIdentifier = UniqueIdentifier;
 
            fbToken.IsEdit = IsEdit;
            fbToken.IsSelected = IsSelected;
            fbToken.IsFocus = IsFocus;
            fbToken.SpecialKeysEnabled = SpecialKeysEnabled;
            fbToken.TokenExpansionState = TokenExpansionState;
            fbToken.IsShowMenu = IsShowMenu;
            fbToken.AutomationId = AutomationId;
            fbToken.IsMarked = IsMarked;

            // Cleared after copying, so a mark reaches only the next SetValuesTo call.
            IsMarked = false;
        }

        protected virtual void SetDerivedPropertyValues()
        {
        }

        protected virtual void SanityCheck()
        {
        }

        //========================= PRIVATE METHODS ======================

        private void DeriveErrorInfo()
        {
            // HasError is true when there is at least one error.
            HasError = Errors.Any();

            if (HasError)
            {
                var sb = new StringBuilder();

                // Descriptions are joined with a line break between entries and none before the
                // first. For example, errors "A" and "B" give "A", a newline, then "B".
                foreach (ErrorInfo ei in Errors)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(ei.Description);
                }

                ErrorText = sb.ToString();
            }
            else
            {
                // Empty string rather than null when there are no errors.
                ErrorText = string.Empty;
            }
        }

        public void Dispose()
        {
            // Only the Parent link is cleared. Events, errors and injected services are left as
            // they are.
            Parent = null;
        }
    }
}
