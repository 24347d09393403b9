/*
 * Backs the preferences dialog by copying values from the injected preferences service into
 * bindable properties, letting the view edit them, and copying them back only when OK runs. The
 * numeric save format appears as four flags, IsSelected1 to IsSelected4, one for each value from 1
 * to 4, next to four fixed sample strings. OK writes the preferences and Cancel does not, but both
 * publish RemoveSubstituteUiEvent to take the dialog away. Both commands use EventAggregator, so
 * it must be injected before either runs.
 */
using System;
using Talrotro.FunctionBuilder.Services.Preferences;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class UserPreferencesViewModel : BaseViewModel, IDialogViewModel, IAlternativeTitleProvider
    {
        /// <summary>
        /// Fixed sample texts exposed as Content1 to Content4, numbered like the IsSelected flags;
        /// nothing in this class changes them.
        /// </summary>
        private const string _content1 = "\"Calendar=1A\", \"Currency=GBP\"";
        private const string _content2 = "\"Calendar=1A, Currency=GBP\"";
        private const string _content3 = "\"Calendar,Currency\", \"1A,GBP\"";
        private const string _content4 = "\"Calendar\", \"1A\", \"Currency\", \"GBP\"";

        #region instance vars

        private IPreferencesService _preferencesService;
        private IEventAggregator _eventAggregator;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _okCommand;
        private bool _isOkEnabled;
        private bool _isSelected1;
        private bool _isSelected2;
        private bool _isSelected3;
        private bool _isSelected4;
        private bool _showHintInPrompt;
        private bool _hintShouldAnimate;
        private bool _showSplash;
        private bool _autoEditOnCellChanged;

        #endregion instance vars

        #region props

        /// <summary>
        /// Filled by the Unity container when it resolves this class, so it is still null inside
        /// the constructor.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
            set
            {
                if (_eventAggregator == value)
                    return;
                _eventAggregator = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (_cancelCommand == value)
                    return;
                _cancelCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand OkCommand
        {
            get { return _okCommand; }
            set
            {
                if (_okCommand == value)
                    return;
                _okCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting this loads the UI properties at once, so the service's Preferences must already
        /// be readable when it is injected. There is no same-value check and no change
        /// notification, and assigning the service again, even the same one, reloads every field
        /// and discards unsaved edits in the dialog.
        /// </summary>
        [Dependency]
        public IPreferencesService PreferencesService
        {
            get { return _preferencesService; }
            set
            {
                _preferencesService = value;
                PutPreferencesToUi();
            }
        }

        public bool IsOkEnabled
        {
            get { return _isOkEnabled; }
            set
            {
                if (_isOkEnabled == value)
                    return;
                _isOkEnabled = value;
                OnPropertyChanged();
            }
        }

        public string Content1
        {
            get { return _content1; }
        }

        public string Content2
        {
            get { return _content2; }
        }

        public string Content3
        {
            get { return _content3; }
        }

        public string Content4
        {
            get { return _content4; }
        }

        /// <summary>
        /// The four flags are set independently; setting one does not clear the others, and
        /// GetPreferencesFromUi takes the lowest-numbered true flag.
        /// </summary>
        public bool IsSelected1
        {
            get { return _isSelected1; }
            set
            {
                if (_isSelected1 == value)
                    return;
                _isSelected1 = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected2
        {
            get { return _isSelected2; }
            set
            {
                if (_isSelected2 == value)
                    return;
                _isSelected2 = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected3
        {
            get { return _isSelected3; }
            set
            {
                if (_isSelected3 == value)
                    return;
                _isSelected3 = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected4
        {
            get { return _isSelected4; }
            set
            {
                if (_isSelected4 == value)
                    return;
                _isSelected4 = value;
                OnPropertyChanged();
            }
        }

        public bool ShowHintInPrompt
        {
            get { return _showHintInPrompt; }
            set
            {
                if (_showHintInPrompt == value)
                    return;
                _showHintInPrompt = value;
                OnPropertyChanged();
            }
        }

        public bool HintShouldAnimate
        {
            get { return _hintShouldAnimate; }
            set
            {
                if (_hintShouldAnimate == value)
                    return;
                _hintShouldAnimate = value;
                OnPropertyChanged();
            }
        }

        public bool ShowSplash
        {
            get { return _showSplash; }
            set
            {
                if (_showSplash == value)
                    return;
                _showSplash = value;
                OnPropertyChanged();
            }
        }

        public bool AutoEditOnCellChanged
        {
            get { return _autoEditOnCellChanged; }
            set
            {
                if (_autoEditOnCellChanged == value)
                    return;
                _autoEditOnCellChanged = value;
                OnPropertyChanged();
            }
        }

        #endregion props

        #region constructors

        public UserPreferencesViewModel()
        {
            CancelCommand = new DelegateCommand(DoCancelCommand);
            OkCommand = new DelegateCommand(DoOkCommand);
            // OK starts enabled, and no code in this class turns it off.
            IsOkEnabled = true;
        }

        #endregion constructors

        #region internal methods

        private void DoCancelCommand()
        {
            // Abandon changes. Ui is still in default state because
            // we didn't modify the PreferencesService; dialog state is volatile.
            EventAggregator.GetEvent<RemoveSubstituteUiEvent>().Publish(null);
        }

        private void DoOkCommand()
        {
            // The dialog's values are copied into Preferences before WritePreferences so the write
            // includes the edits. If the write throws, the event below is not published and the
            // dialog stays.
            GetPreferencesFromUi();
            PreferencesService.WritePreferences();
            EventAggregator.GetEvent<RemoveSubstituteUiEvent>().Publish(null);
        }

        private void PutPreferencesToUi()
        {
            // A SaveFormat outside 1 to 4, such as 0 or 5, leaves all four flags false; SaveFormat
            // 3 sets only IsSelected3.
            var p = PreferencesService.Preferences;
            IsSelected1 = p.SaveFormat == 1;
            IsSelected2 = p.SaveFormat == 2;
            IsSelected3 = p.SaveFormat == 3;
            IsSelected4 = p.SaveFormat == 4;
            ShowHintInPrompt = p.ShowHintInPrompt;
            HintShouldAnimate = p.HintShouldAnimate;
            ShowSplash = p.ShowSplash;
            AutoEditOnCellChanged = p.AutoEditOnCellChanged;
        }

        private void GetPreferencesFromUi()
        {
            var p = PreferencesService.Preferences;
            // The flags are checked in order from 1 to 4 and the first true one wins, so with
            // IsSelected2 and IsSelected4 both true, x is 2. With no flag true, x is 0 and
            // SaveFormat keeps its stored value.
            var x = IsSelected1 ? 1 : IsSelected2 ? 2 : IsSelected3 ? 3 : IsSelected4 ? 4 : 0;
            if (x > 0)
                p.SaveFormat = x;

            p.ShowHintInPrompt = ShowHintInPrompt;
            p.HintShouldAnimate = HintShouldAnimate;
            p.ShowSplash = ShowSplash;
            p.AutoEditOnCellChanged = AutoEditOnCellChanged;
        }

        #endregion internal methods

        #region interface implementations

        /// <summary>
        /// Returns without calling initializeCallback.
        /// </summary>
        public void Initialize(Action<IDialogViewModel> initializeCallback)
        {
            // nothing needs async initialization in this class
        }

        /// <summary>
        /// The title is a fixed string and is not read from the preferences.
        /// </summary>
        public string GetTitle()
        {
            return "Preferences";
        }

        #endregion interface implementations
    }
}
