/*
 * Provides a date autocomplete with five commands that each produce a date text and pass it to
 * Update. The Today, Yesterday and date-selected commands produce a short-date string, and the two
 * Bb commands produce a fixed function-expression string. Update stores the text in
 * AutocompleteText and publishes an AutocompleteTextChangedEvent marked as a Date value. Each
 * command then publishes a UserActionEvent with AutocompleteSelect. The event aggregator comes in
 * by Unity property injection, so it must be set before any command or Update runs. Most of the
 * list-navigation interface members do nothing or return null or an empty array.
 */
using System;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Microsoft.Practices.Prism.Events;
using Unity;

using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Microsoft.Practices.Prism.Commands;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
	public class AutocompleteDateViewModel : BaseViewModel, Interfaces.IAutocompleteViewModel
	{
		#region EventAggregator

        /// <summary>
        /// Property injection leaves this null until the container builds up the object, so on an
        /// instance made with plain new, any command or Update throws NullReferenceException when
        /// it publishes.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

		#endregion


	    private DelegateCommand todayTextCommand;

	    public DelegateCommand TodayTextCommand
	    {
	        get { return todayTextCommand; }
	        set
	        {
	            if (todayTextCommand == value) return;
	            todayTextCommand = value;
                OnPropertyChanged("TodayTextCommand");
	        }
	    }

	    private DelegateCommand yesterdayTextCommand;

	    public DelegateCommand YesterdayTextCommand
	    {
	        get { return yesterdayTextCommand; }
	        set
	        {
	            if (yesterdayTextCommand == value) return;
	            yesterdayTextCommand = value;
                OnPropertyChanged("YesterdayTextCommand");
	        }
	    }

	    private DelegateCommand todayBbCommand;

	    public DelegateCommand TodayBbCommand
	    {
	        get { return todayBbCommand; }
	        set
	        {
	            if (todayBbCommand == value) return;
	            todayBbCommand = value;
                OnPropertyChanged("TodayBbCommand");
	        }
	    }

	    private DelegateCommand yesterdayBbCommand;

	    public DelegateCommand YesterdayBbCommand
	    {
	        get { return yesterdayBbCommand; }
	        set
	        {
	            if (yesterdayBbCommand == value) return;
	            yesterdayBbCommand = value;
                OnPropertyChanged("YesterdayBbCommand");
	        }
	    }

	    private DelegateCommand<DateTime?> dateSelectedCommand;

	    public DelegateCommand<DateTime?> DateSelectedCommand
	    {
	        get { return dateSelectedCommand; }
	        set
	        {
	            if (dateSelectedCommand == value) return;
	            dateSelectedCommand = value;
	            OnPropertyChanged("DateSelectedCommand");
	        }
	    }

	    /// <summary>
	    /// All five commands are built here so bindings find them on first read. The autocomplete
	    /// starts visible, and GetViewModelContext reports that visibility as IsAcListVisible.
	    /// </summary>
	    public AutocompleteDateViewModel()
	    {
	        TodayTextCommand = new DelegateCommand(DoTodayTextCommand);
	        YesterdayTextCommand = new DelegateCommand(DoYesterdayTextCommand);
	        TodayBbCommand = new DelegateCommand(DoTodayBbCommand);
	        YesterdayBbCommand = new DelegateCommand(DoYesterdayBbCommand);
	        DateSelectedCommand = new DelegateCommand<DateTime?>(DoDateSelectedCommand);

	        IsAutocompleteVisible = true;
        }

        /// <summary>
        /// Takes today's date without its time part and formats it with the current culture's short
        /// date pattern, so the text differs between cultures.
        /// </summary>
        private void DoTodayTextCommand()
        {
	        var autocompleteViewModelAction = new AutocompleteViewModelAction
	        {
                // display text
	            Action = AutocompleteViewModelActionEnum.Update, 
                Text = DateTime.Now.Date.ToShortDateString()
	        };

	        // Update runs before the user action is published, so AutocompleteText is already
	        // changed and the text-changed event already sent when UserActionEvent goes out.
	        this.Update(autocompleteViewModelAction, null);
            EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData()
            {
                UserAction = UserActionEnum.AutocompleteSelect
            });
        }

        /// <summary>
        /// Subtracts one day from the current moment and then drops the time, which gives
        /// yesterday's date at midnight before formatting.
        /// </summary>
        private void DoYesterdayTextCommand()
        {
            var autocompleteViewModelAction = new AutocompleteViewModelAction
	        {
                // display text
	            Action = AutocompleteViewModelActionEnum.Update, 
                Text = DateTime.Now.AddDays(-1).Date.ToShortDateString()
	        };

	        this.Update(autocompleteViewModelAction, null);
            EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData()
            {
                UserAction = UserActionEnum.AutocompleteSelect
            });
        }

	    /// <summary>
	    /// Unlike the Text commands, this inserts the fixed expression text "BToday()" rather than
	    /// a formatted date string.
	    /// </summary>
	    private void DoTodayBbCommand()
	    {
	        this.Update(new AutocompleteViewModelAction()
	        {
                // display text
	            Action = AutocompleteViewModelActionEnum.Update, 
                Text = "BToday()"
	        }, null);
            EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData()
            {
                UserAction = UserActionEnum.AutocompleteSelect
            });
        }

        /// <summary>
        /// The escaped quotes make the stored text BAddPeriods(BToday(),"d", -1), a fixed string
        /// that does not depend on the current date.
        /// </summary>
        private void DoYesterdayBbCommand()
        {
	        this.Update(new AutocompleteViewModelAction()
	        {
                // display text
	            Action = AutocompleteViewModelActionEnum.Update, 
                Text = "BAddPeriods(BToday(),\"d\", -1)"
	        }, null);
            EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData()
            {
                UserAction = UserActionEnum.AutocompleteSelect
            });
        }
		

		#region Implementation of Interfaces.IAutocompleteViewModel

        /// <summary>
        /// A null date from the binding falls back to now, so this command always yields a date
        /// text. Any time part of the given date is dropped before formatting.
        /// </summary>
        private void DoDateSelectedCommand(DateTime? date)
        {
            var autocompleteViewModelAction = new AutocompleteViewModelAction
            {
                // display text
                Action = AutocompleteViewModelActionEnum.Update,
                Text = (date ?? DateTime.Now).Date.ToShortDateString()
            };

            this.Update(autocompleteViewModelAction, null);

            EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData()
            {
                UserAction = UserActionEnum.AutocompleteSelect
            });
        }

        /// <summary>
        /// Writes nothing into the autocomplete context.
        /// </summary>
        public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
        {
            return;
        }

        [Obsolete]
        public void SetPropertiesInContext(UserInput.UserActionContext context)
        {
            ;
        }

		private string autocompleteText;

		public string AutocompleteText
		{
			get
			{
				return this.autocompleteText;
			}
			set
			{
				// The ordinal comparison suppresses the notification when the text is unchanged.
				// Two nulls count as equal, so calling Reset twice raises only one change.
				if (String.Equals(this.autocompleteText, value, StringComparison.Ordinal))
				{
					return;
				}
				this.autocompleteText = value;
				this.OnPropertyChanged("AutocompleteText");
			}
		}

		private string valueFormatString;

		/// <summary>ValueFormatString property</summary>
		public string ValueFormatString
		{
			get
			{
				return this.valueFormatString;
			}
			set
			{
				if (String.Equals(this.valueFormatString, value, StringComparison.Ordinal))
				{
					return;
				}
				this.valueFormatString = value;
				this.OnPropertyChanged("ValueFormatString");
			}
		}

		/// <summary>
		/// Clears only the text. Unlike Update, it publishes no AutocompleteTextChangedEvent, so
		/// listeners of that event are not told about the reset.
		/// </summary>
		public void Reset(IUserActionContext context)
		{
			this.AutocompleteText = null;
		}

		/// <summary>
		/// Does nothing for any action.
		/// </summary>
		public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
		{
		}

		/// <summary>GetActionOnSelect method</summary>
		public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
		{
			// Returns null for every action, so there is no select action to run.
			return null;
		}

        public System.Collections.Generic.IEnumerable<object> GetCurrentMatches()
        {
            // Always returns an empty sequence.
            return new object[0];
        }
		/// <summary>
		/// The single path through which every command sets the text. The context parameter is not
		/// read, and action must not be null. The published data reads the property after
		/// assignment, so it carries the text just stored, or the old text when the new one
		/// compared equal.
		/// </summary>
		public void Update(AutocompleteViewModelAction action, IUserActionContext context)
		{
			this.AutocompleteText = action.Text;
            
			this.EventAggregator.GetEvent<AutocompleteTextChangedEvent>().Publish(new AutocompleteTextChangedData
			{
				AutocompleteText = this.AutocompleteText,
				AutocompleteValueType = AutocompleteValueTypeEnum.Date
			});
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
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

		/// <summary>GetViewModelContext method</summary>
		public void GetViewModelContext(IFunctionBuilderViewModelContext context)
		{
			// Visibility mirrors IsAutocompleteVisible, and no list item is ever reported as
			// selected.
			context.IsAcListVisible = IsAutocompleteVisible;
			context.IsAcListItemSelected = false;
		}
		#endregion

	    private bool isAutocompleteVisible;

	    public bool IsAutocompleteVisible
	    {
	        get { return isAutocompleteVisible; }
	        set
	        {
	            if (isAutocompleteVisible == value) return;
	            isAutocompleteVisible = value;
                OnPropertyChanged("IsAutocompleteVisible");
	        }
	    }


	    private Interfaces.IAutocompleteFilterUiViewModel autocompleteFilterUiViewModel;

	    public Interfaces.IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel
	    {
	        get { return autocompleteFilterUiViewModel; }
	        set
	        {
	            if (autocompleteFilterUiViewModel == value) return;
	            autocompleteFilterUiViewModel = value;
	            OnPropertyChanged("AutocompleteFilterUiViewModel");
	        }
	    }
	}
}
