/*
 * Lets the user choose an absolute date, held in SelectedDate, and step it one day at a time with
 * the up and down moves. Every change to SelectedDate, and every change on the time editor, passes
 * the current date to the base editor's UpdateDateString, so the text tracks both. Reset copies
 * the caller's date in. EnterDateCommand publishes an Enter user action through the owning entry
 * control's event aggregator.
 */
using System;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class PickFromCalendarDateEditorViewModel : BaseDateEditorViewModel
    {
        #region Private Members
        private DateTime? _selectedDate;
        private DelegateCommand _enterDateCommand;
        #endregion //Private Members

        #region Public Constructors
        public PickFromCalendarDateEditorViewModel(BaseDateEntryControlViewModel baseDateEntryControlViewModel)
            : base(baseDateEntryControlViewModel)
        {
            TimeEditor.PropertyChanged += TimeEditorOnPropertyChanged;
            // The aggregator is read from the owning entry control when the command runs. The
            // injected EventAggregator property is not used here, and Unity fills [Dependency]
            // properties only after the constructor returns.
            EnterDateCommand = new DelegateCommand(() => UserActionSender.SendUserAction(_baseDateEntryControlViewModel.EventAggregator, new UserActionData { UserAction = UserActionEnum.Enter }));
        }

        #endregion //Public Constructors

        #region Public Properties

        public DelegateCommand EnterDateCommand
        {
            get { return _enterDateCommand; }
            set
            {
                if (_enterDateCommand == value)
                    return;

                _enterDateCommand = value;
                OnPropertyChanged("EnterDateCommand");
            }
        }

        [Dependency]
        public IFbLogger Logger { get; set; }

        [Dependency]
        public IEventAggregator EventAggregator { get; set; }
        #endregion //Public Properties

        #region Public Methods

        public override void Reset(IUserActionContext context, DateTime? selectedDate)
        {
            base.Reset(context, selectedDate);
            // If the date equals the current one, the setter returns early and UpdateDateString is
            // not called again.
            SelectedDate = selectedDate;
        }

        public override void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
            // With no date chosen there is nothing to step from, so moves are ignored.
            if (SelectedDate.HasValue == false)
                return;

            // MoveDown goes one day later and MoveUp one day earlier. AddDays handles month and
            // year ends, so stepping up from the 1st lands on the previous month's last day. Other
            // actions do nothing.
            if (action == AutocompleteViewModelActionEnum.MoveDown)
                SelectedDate = SelectedDate.Value.AddDays(1);
            else if (action == AutocompleteViewModelActionEnum.MoveUp)
                SelectedDate = SelectedDate.Value.AddDays(-1);
        }
        #endregion //Public Methods

        #region Public Properties

        public DateTime? SelectedDate
        {
            get
            { return _selectedDate; }

            set
            {
                if (_selectedDate == value)
                    return;

                _selectedDate = value;
                OnPropertyChanged("SelectedDate");
                // Runs for null too, passing null through.
                UpdateDateString(_selectedDate);
            }
        }
        #endregion //Public Properties

        #region Private Methods
        private void TimeEditorOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateDateString(_selectedDate);
        }
        #endregion //Private Methods
    }
}
