/*
 * Turns a date picked in a calendar into a user action. When SelectedDateCommand gets a non-null
 * date, it sends an AutocompleteSelect action with the date as short-date text. It then publishes
 * CloseDialogEvent for the calendar dialog. The event aggregator comes in by Unity property
 * injection and must be set before the command runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Unity;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;

using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class CalendarViewModel : BaseViewModel
    {
        #region EventAggregator

        IEventAggregator eventAggregator;

        [Dependency]
        public IEventAggregator EventAggregator
        {
            get
            {
                return eventAggregator;
            }
            set
            {
                // Assigning the same instance raises no property change.
                if (this.eventAggregator == value)
                {
                    return;
                }
                this.eventAggregator = value;
                this.OnPropertyChanged("EventAggregator");
            }
        }

        #endregion


        #region SelectedDateCommand

        DelegateCommand<DateTime?> selectedDateCommand;

        public DelegateCommand<DateTime?> SelectedDateCommand
        {
            get
            {
                return selectedDateCommand;
            }
            set
            {
                if (this.selectedDateCommand == value)
                {
                    return;
                }
                this.selectedDateCommand = value;
                this.OnPropertyChanged("SelectedDateCommand");
            }
        }
        #endregion

        public CalendarViewModel()
        {
            this.SelectedDateCommand = new DelegateCommand<DateTime?>((dt) =>
                {
                    // A null date does nothing at all, so no action is sent and the dialog is not
                    // closed.
                    if (dt != null)
                    {
                        // The user action is sent before the close event is published.
                        // ToShortDateString leaves out the time part, and the format follows the
                        // current culture.
                        UserActionSender.SendUserAction(this.EventAggregator, new UserActionData() { UserAction = UserActionEnum.AutocompleteSelect, Text = dt.Value.ToShortDateString() });

                        this.EventAggregator.GetEvent<CloseDialogEvent>().Publish(ShowDialogEnum.CalendarDialog);
                    }
                });
        }
    }

}
