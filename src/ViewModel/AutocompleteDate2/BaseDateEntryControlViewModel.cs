/*
 * Base view model for a date entry panel that acts as an autocomplete editor. It joins a date part
 * from a subclass-supplied DateEditorViewModel with an optional relative offset from
 * RelativeDateViewModel into one TextResult string. Subclasses create the editor in their
 * constructor and subscribe DateEditorViewModelOnSelectedDateChanged to its SelectedDateChanged
 * event. That handler, the relative panel's RelativeDateChanged event and a change of IsRelative
 * all rebuild TextResult through SetTextResult. The OK and Cancel commands publish user action
 * events on the injected event aggregator, and GetActionOnSelect returns TextResult as the
 * selected key.
 */
using System;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    /// <summary>
    /// Concrete subclasses must assign DateEditorViewModel before Reset or MoveSelection runs,
    /// since both use it without a null check.
    /// </summary>
    public abstract class BaseDateEntryControlViewModel : BaseViewModel, IAutoCompleteDateEditorViewModel, IAutocompleteViewModel
    {
        private bool _isRelative;
        private bool _isAlwaysRelative;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _okCommand;
        private BaseDateEditorViewModel _dateEditorViewModel;
        private RelativeDatePanelViewModel _relativeDateViewModel;
        private string _dateEntryControlTitle;
        private string _datePartText;
        private string _textResult;
        private FbIntradayModeEnum _intradayMode;
        private bool _isOkEnabled;
        private bool _isRelativeDatePanelVisible;
        private string _valueFormatString;
        private IParameterMetadata _parameterMetadata;
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        [Dependency]
        public IFbLogger Logger { get; set; }

        /// <summary>
        /// Filled by Unity property injection after construction, so it is null inside the
        /// constructor and in any instance the container did not build up; both commands
        /// dereference it.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public DelegateCommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                // The setters in this class raise PropertyChanged only on a real change, using
                // reference equality for objects and ordinal comparison for strings.
                if (_cancelCommand == value)
                    return;

                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        public DelegateCommand OkCommand
        {
            get => _okCommand;
            set
            {
                if (_okCommand == value)
                    return;

                _okCommand = value;
                OnPropertyChanged(nameof(OkCommand));
            }
        }

        public BaseDateEditorViewModel DateEditorViewModel
        {
            get => _dateEditorViewModel;
            set
            {
                if (_dateEditorViewModel == value)
                    return;

                _dateEditorViewModel = value;
                OnPropertyChanged(nameof(DateEditorViewModel));
            }
        }

        public RelativeDatePanelViewModel RelativeDateViewModel
        {
            get => _relativeDateViewModel;
            set
            {
                if (_relativeDateViewModel == value)
                    return;

                _relativeDateViewModel = value;
                OnPropertyChanged(nameof(RelativeDateViewModel));
            }
        }

        public string DateEntryControlTitle
        {
            get => _dateEntryControlTitle;
            set
            {
                if (string.Equals(_dateEntryControlTitle, value, StringComparison.Ordinal))
                    return;

                _dateEntryControlTitle = value;
                OnPropertyChanged(nameof(DateEntryControlTitle));
            }
        }

        public string DatePartText
        {
            get => _datePartText;
            set
            {
                if (string.Equals(_datePartText, value, StringComparison.Ordinal))
                    return;

                _datePartText = value;
                OnPropertyChanged(nameof(DatePartText));
            }
        }

        public string TextResult
        {
            get => _textResult;
            set
            {
                if (string.Equals(_textResult, value, StringComparison.Ordinal))
                    return;

                _textResult = value;
                OnPropertyChanged(nameof(TextResult));
            }
        }

        public bool IsRelative
        {
            get => _isRelative;
            set
            {
                if (_isRelative == value)
                    return;

                _isRelative = value;
                OnPropertyChanged(nameof(IsRelative));

                // Unlike the plain setters, a real change here rebuilds TextResult, so the
                // relative suffix is added or dropped at once.
                SetTextResult();
            }
        }

        public bool IsAlwaysRelative
        {
            get => _isAlwaysRelative;
            set
            {
                if (_isAlwaysRelative == value)
                    return;

                _isAlwaysRelative = value;
                OnPropertyChanged(nameof(IsAlwaysRelative));

                // Turning this on forces IsRelative on, while turning it off leaves IsRelative
                // unchanged.
                if (_isAlwaysRelative)
                    IsRelative = true;
            }
        }

        public FbIntradayModeEnum IntradayMode
        {
            get => _intradayMode;
            set
            {
                if (_intradayMode == value)
                    return;

                _intradayMode = value;
                OnPropertyChanged(nameof(IntradayMode));
            }
        }

        public bool IsOkEnabled
        {
            get => _isOkEnabled;
            set
            {
                if (_isOkEnabled == value)
                    return;

                _isOkEnabled = value;
                OnPropertyChanged(nameof(IsOkEnabled));
            }
        }

        public bool IsRelativeDatePanelVisible
        {
            get => _isRelativeDatePanelVisible;
            set
            {
                if (_isRelativeDatePanelVisible == value)
                    return;

                _isRelativeDatePanelVisible = value;
                OnPropertyChanged(nameof(IsRelativeDatePanelVisible));
            }
        }


        /// <summary>
        /// Runs before the subclass constructors, so the "?" title and the visible relative panel
        /// are only defaults that subclasses may overwrite.
        /// </summary>
        protected BaseDateEntryControlViewModel()
        {
            IsRelativeDatePanelVisible = true;
            CancelCommand = new DelegateCommand(DoCancelCommand);
            OkCommand = new DelegateCommand(DoOkCommand);
            DateEntryControlTitle = "?";
            RelativeDateViewModel = new RelativeDatePanelViewModel();
            // The panel is created and owned here, and its change event rebuilds TextResult from
            // the panel's current number and selections.
            RelativeDateViewModel.RelativeDateChanged += RelativeDateViewModelOnRelativeDateChanged;
        }

        public virtual void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext) { }

        [Obsolete]
        public void SetPropertiesInContext(UserActionContext context) { }

        public void Update(AutocompleteViewModelAction action)
        {
        }

        public virtual string ValueFormatString
        {
            get { return _valueFormatString; }
            set
            {
                if (string.Equals(_valueFormatString, value, StringComparison.Ordinal))
                    return;

                _valueFormatString = value;
                OnPropertyChanged(nameof(ValueFormatString));
            }
        }

        public IParameterMetadata ParameterMetadata
        {
            get { return _parameterMetadata; }
            set
            {
                if (_parameterMetadata == value)
                    return;

                _parameterMetadata = value;
                OnPropertyChanged(nameof(ParameterMetadata));
            }
        }

        /// <summary>
        /// Sets up the editor with the current time as its date and then resets the relative panel;
        /// the relative subclasses call this first and then reset the editor again with their own
        /// argument.
        /// </summary>
        public virtual void Reset(IUserActionContext context)
        {
            IntradayMode = context.IntradayMode;
            // The editors in this folder call OnSelectedDateChanged from their Reset override to
            // report their date part.
            DateEditorViewModel.Reset(context, DateTime.Now);
            RelativeDateViewModel.Reset();
        }

        /// <summary>
        /// Navigation actions go straight to the date editor.
        /// </summary>
        public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
            DateEditorViewModel.MoveSelection(action, context);
        }

        /// <summary>
        /// Ignores both arguments and returns the composed TextResult as the key to use; if nothing
        /// has been composed yet, the key is null.
        /// </summary>
        public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
        {
            return new AutocompleteActionOnSelect
            {
                Selection = new KeyDescriptionTuple
                {
                    Action = KeyDescriptionActionEnum.UseKey,
                    Key = TextResult
                }
            };
        }

        private bool _isAutocompleteVisible;

        public bool IsAutocompleteVisible
        {
            get => _isAutocompleteVisible;
            set
            {
                if (_isAutocompleteVisible == value)
                    return;

                _isAutocompleteVisible = value;
                OnPropertyChanged(nameof(IsAutocompleteVisible));
            }
        }

        private IAutocompleteViewModel _parentViewModel;

        public IAutocompleteViewModel ParentViewModel
        {
            get => _parentViewModel;
            set
            {
                if (_parentViewModel == value)
                    return;

                _parentViewModel = value;
                OnPropertyChanged(nameof(ParentViewModel));
            }
        }

        private IAutocompleteFilterUiViewModel _autocompleteFilterUiViewModel;

        public IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel
        {
            get => _autocompleteFilterUiViewModel;
            set
            {
                if (_autocompleteFilterUiViewModel == value)
                    return;

                _autocompleteFilterUiViewModel = value;
                OnPropertyChanged(nameof(AutocompleteFilterUiViewModel));
            }
        }

        public System.Collections.Generic.IEnumerable<object> GetCurrentMatches()
        {
            return new object[0];
        }

        public void Update(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void Update(IParameterMetadata parameterMetadata, IUserActionContext context)
        {
        }

        public void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void ToggleShowMore(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void ToggleLiteralValueEditor(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void ShowExtendedDescription(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        /// <summary>
        /// Hides the autocomplete list while the date panel is shown; the subclass overrides repeat
        /// these two settings and add a hint text instead of calling this.
        /// </summary>
        public virtual void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
        }

        /// <summary>
        /// Protected so subclasses can subscribe it to their editor's SelectedDateChanged. It
        /// copies the date string and the OK flag from the event, then rebuilds TextResult with the
        /// new date part.
        /// </summary>
        protected void DateEditorViewModelOnSelectedDateChanged(object sender, SelectedDateChangedArgs selectedDataChangedArgs)
        {
            DatePartText = selectedDataChangedArgs.DateString;
            IsOkEnabled = selectedDataChangedArgs.IsOkEnabled;

            SetTextResult();
        }

        private void RelativeDateViewModelOnRelativeDateChanged(object sender, EventArgs eventArgs)
        {
            SetTextResult();
        }

        /// <summary>
        /// Layout of the relative suffix: sign, number, then the characters of the panel's first
        /// and second selections.
        /// </summary>
        private const string Format1 = "{0}{1:G0}{2}{3}";

        /// <summary>
        /// Cancel publishes only an Escape user action and changes no state here.
        /// </summary>
        private void DoCancelCommand()
        {
            EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData
            {
                UserAction = UserActionEnum.Escape,
            });
        }

        /// <summary>
        /// The published event carries no value; the composed text is exposed through
        /// GetActionOnSelect.
        /// </summary>
        private void DoOkCommand()
        {
            EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData
            {
                UserAction = UserActionEnum.AutocompleteSelect,
            });
        }

        /// <summary>
        /// TextResult is DatePartText followed by the relative suffix, and the suffix is used only
        /// while IsRelative is true.
        /// </summary>
        private void SetTextResult()
        {
            // A "+" is prefixed for zero and positive NumberOf, because negative numbers already
            // format with "-". Example: NumberOf -3 with selection characters a and b gives
            // "-3ab", and NumberOf 0 with only the first selection set gives "+0a".
            var relativeText = IsRelative ? string.Format(Format1,
                        RelativeDateViewModel.NumberOf >= 0d ? "+" : string.Empty,
                        RelativeDateViewModel.NumberOf,
                        RelativeDateViewModel.Selection1SelectedItem != null ? RelativeDateViewModel.Selection1SelectedItem.Char.ToString() : string.Empty,
                        RelativeDateViewModel.Selection2SelectedItem != null ? RelativeDateViewModel.Selection2SelectedItem.Char.ToString() : string.Empty
                        )
                    : string.Empty;

            // A null date part counts as empty, so date part "ED" with suffix "+2ab" gives
            // "ED+2ab", while an empty date part leaves only the suffix.
            var datePartText = DatePartText ?? string.Empty;
            var result = $"{datePartText}{relativeText}";
            TextResult = result;
        }
    }
}
