/*
 * Drives the autocomplete panel for choosing a field format string, implementing
 * IAutocompleteViewModel with most list operations left empty. Reset loads a FormatSpecViewModel
 * from the Unity container on first use, then seeds FormatString from the first value of the
 * context's parameter token. FormatString and SelectedFormatSpecEntry feed each other: choosing an
 * entry copies its string, and setting the string looks up the matching group and entry through
 * SetSelection. The OK and Cancel commands publish Enter and Escape user actions through the event
 * aggregator, and GetActionOnSelect hands the current string back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Content;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
	public class AutocompleteFieldFormatViewModel : BaseViewModel, IAutocompleteViewModel
	{
		#region Fields
		/// <summary>
		/// Lock guarding the one-time creation of FormatSpec in Load.
		/// </summary>
		private readonly object _syncObject = new object();
		/// <summary>
		/// Held while SetSelection runs; a count of one lets a nested call see it taken and skip
		/// instead of recursing through the property setters.
		/// </summary>
		private readonly SemaphoreSlim _reentrancySemaphore = new SemaphoreSlim(1, 1);
		private FormatSpecEntryViewModel _selectedFormatSpecEntry;
		private string _formatString;
		#endregion

		public AutocompleteFieldFormatViewModel()
		{
			// The lambdas read EventAggregator when the command executes, not when it is built, so
			// the property-injected aggregator set after the constructor is the one used. OK
			// publishes an Enter action with no originating token.
			OkCommand = new DelegateCommand(() => 
				UserActionSender.SendUserAction(EventAggregator, new UserActionData()
				{
					UserAction = UserActionEnum.Enter,
					OriginatingToken = null
				}));
			// Cancel publishes an Escape action the same way.
			CancelCommand = new DelegateCommand(() => 
				UserActionSender.SendUserAction(EventAggregator, new UserActionData()
				{
					UserAction = UserActionEnum.Escape,
					OriginatingToken = null
				}));
		}
		#region dependency injected members
		[Dependency]
		public IUnityContainer Container { get; set; }

		[Dependency]
		public IFbLogger Logger { get; set; }

		[Dependency]
		public IEventAggregator EventAggregator
		{
			get { return _eventAggregator; }
			set
			{
				if (_eventAggregator == value)
					return;

				_eventAggregator = value;
				OnPropertyChanged("EventAggregator");
			}
		}
		private IEventAggregator _eventAggregator;
		#endregion

		/// <summary>
		/// Command called when user clicks the ok button.
		/// </summary>
		public DelegateCommand OkCommand
		{
			get
			{
				return _okCommand;
			}
			set
			{
				if (_okCommand == value)
					return;
				_okCommand = value;
				OnPropertyChanged("OkCommand");
			}
		}
		private DelegateCommand _okCommand;

		/// <summary>
		/// Command called when user clicks cancel button.
		/// </summary>
		public DelegateCommand CancelCommand
		{
			get
			{
				return _cancelCommand;
			}
			set
			{
				if (_cancelCommand == value)
					return;
				_cancelCommand = value;
				OnPropertyChanged("CancelCommand");
			}
		}
		private DelegateCommand _cancelCommand;
		public event EventHandler SeizeFocusEvent;

		public FieldDataTypeEnum FieldDataType
		{
			get
			{
				return _fieldDataType;
			}
			set
			{
				if (_fieldDataType == value)
					return;
				_fieldDataType = value;
				OnPropertyChanged("FieldDataType");
			}
		}
		private FieldDataTypeEnum _fieldDataType;

		public FormatSpecViewModel FormatSpec
		{
			get
			{
				return _formatSpec;
			}
			set
			{
				if (_formatSpec == value)
					return;
				_formatSpec = value;
				OnPropertyChanged("FormatSpec");
			}
		}
		private FormatSpecViewModel _formatSpec;

		public FormatSpecGroupViewModel SelectedFormatSpecGroup
		{
			get
			{
				return _selectedFormatSpecGroup;
			}
			set
			{
				if (_selectedFormatSpecGroup == value)
					return;
				_selectedFormatSpecGroup = value;
				OnPropertyChanged("SelectedFormatSpecGroup");
			}
		}
		private FormatSpecGroupViewModel _selectedFormatSpecGroup;

		public FormatSpecEntryViewModel SelectedFormatSpecEntry
		{
			get
			{
				return _selectedFormatSpecEntry;
			}
			set
			{
				if (_selectedFormatSpecEntry == value)
					return;
				_selectedFormatSpecEntry = value;
				OnPropertyChanged("SelectedFormatSpecEntry");
				// Clearing the selection to null leaves FormatString as it was; only a non-null
				// entry copies its string, which in turn runs SetSelection.
				if (_selectedFormatSpecEntry != null)
				{
					this.FormatString = _selectedFormatSpecEntry.FormatString;
				}
			}
		}

		public string FormatString
		{
			get
			{
				return _formatString;
			}
			set
			{
				// Ordinal equality stops both the notification and the selection lookup when the
				// same text is assigned again.
				if (String.Equals(_formatString, value, StringComparison.Ordinal))
					return;
				_formatString = value;
				OnPropertyChanged("FormatString");

				SetSelection();
			}
		}

		public string ValueFormatString
		{
			get
			{
				return _valueFormatString;
			}
			set
			{
				if (String.Equals(_valueFormatString, value, StringComparison.Ordinal))
					return;
				_valueFormatString = value;
				OnPropertyChanged("ValueFormatString");
			}
		}
		private string _valueFormatString;

		public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
		{
		}

		public void Reset(IUserActionContext context)
		{
			// Without a parameter token nothing is loaded, and the current string and selection
			// stay untouched.
			if (context.ParameterToken == null) 
				return;
			
			// If it has a string at all, use it; if not, allow the user to invoke us creating it.
			Load();
			// Only the first value token is read. For example, with no values, or a first value
			// whose FormatString is whitespace, FormatString becomes empty and the selected entry
			// is cleared.
			var valueToken = context.ParameterToken.Values.FirstOrDefault();
			if (valueToken != null && !String.IsNullOrWhiteSpace(valueToken.FormatString))
			{
				FormatString = valueToken.FormatString;
			}
			else
			{
				FormatString = String.Empty;
			}

			// Runs the lookup even when FormatString was unchanged and its setter returned early,
			// so the selection matches the string once FormatSpec has just been loaded.
			SetSelection();
		}

		public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
		{
			// The action argument is ignored; any move just asks for focus to go to the
			// autocomplete and raises SeizeFocusEvent.
			context.GiveAutocompleteFocus = true;
			OnSeizeFocus();
		}

		public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
		{
			// The data type is always String here, whatever FieldDataType holds.
			return 
				new AutocompleteActionOnSelect()
				{
					FieldDataType = FieldDataTypeEnum.String,
					FormatString = FormatString
				};
		}
		public IEnumerable<object> GetCurrentMatches()
		{
			// Always an empty sequence, never null.
			return new object[0];
		}

		public void Update(AutocompleteViewModelAction action, IUserActionContext context)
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
		/// One array instance is shared by the Number, Shares and Float entries below, so changing
		/// an element changes all three lists.
		/// </summary>
		public static string[] NumericFormatStrings = new[] {"#,##0", "##0", "##0.00", "0.00%", "<blank>"};

		/// <summary>
		/// Format choices for each field data type; every list ends with the "&lt;blank&gt;" entry.
		/// </summary>
		private static Dictionary<FieldDataTypeEnum, IEnumerable<string>> FieldTypeFormats =
			new Dictionary<FieldDataTypeEnum, IEnumerable<string>>
			{
				{
					FieldDataTypeEnum.String,
					new[]
					{
						"<blank>"
					}
				},
				{
					FieldDataTypeEnum.Date,
					new[]
					{
						"m/d/yy", "m/d/yyyy", "mmmm d, yyyy", "mmddyyyy", "mmddyy", "<blank>"
					}
				},
				{
					FieldDataTypeEnum.Currency,
					new[]
					{
						"##0.00", "#,##0.00", "$#,##0.00;($#,##0.00)", "#,##0.00;(#,##0.00)", "<blank>"
					}
				},
				{
					FieldDataTypeEnum.Number,
					NumericFormatStrings
				},
				{
					FieldDataTypeEnum.Shares,
					NumericFormatStrings
				},
				{
					FieldDataTypeEnum.Float,
					NumericFormatStrings
				},
				{
					FieldDataTypeEnum.DateTime,
					new[]
					{
						"m/d/yy", "m/d/yyyy", "mmmm d, yyyy", "mmddyyyy", "mmddyy", "Short Date", "Long Date", "hh:mm:ss AMPM",
						"hh:mm:ss", "Long Time", "Long Time", "<blank>"
					}
				},
				{
					FieldDataTypeEnum.Time,
					new[]
					{
						"hh:mm:ss AMPM", "hh:mm:ss", "Long Time", "Long Time", "<blank>"
					}
				},
				{
					FieldDataTypeEnum.Bool,
					new[]
					{
						"<", ">", "<blank>"
					}
				}
			};

		public bool IsAutocompleteVisible
		{
			get
			{
				return _isAutocompleteVisible;
			}
			set
			{
				if (_isAutocompleteVisible == value)
					return;
				_isAutocompleteVisible = value;
				OnPropertyChanged("IsAutocompleteVisible");
			}
		}
		private bool _isAutocompleteVisible;

		public IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel
		{
			get
			{
				return _autocompleteFilterUiViewModel;
			}
			set
			{
				if (_autocompleteFilterUiViewModel == value)
					return;
				_autocompleteFilterUiViewModel = value;
				OnPropertyChanged("AutocompleteFilterUiViewModel");
			}
		}
		private IAutocompleteFilterUiViewModel _autocompleteFilterUiViewModel;

		public void GetViewModelContext(IFunctionBuilderViewModelContext context)
		{
			// Hides the autocomplete list, marks no item as selected and supplies hint text
			// specific to this format editor.
			context.IsAcListVisible = false;
			context.IsAcListItemSelected = false;
			context.AcSpecificHintText = "Pick a Category, then a Type, then edit the Custom string below. Ctrl-TAB to return to the list.";
		}

		private void Load()
		{
			// Double-checked: the unlocked test skips the lock once FormatSpec exists, and the
			// test inside the lock stops two callers from both resolving it.
			if (FormatSpec != null)
				return;

			lock (_syncObject)
			{
				if (FormatSpec == null)
				{
					// Errors are logged, not rethrown. FormatSpec is assigned before its Load
					// runs, so if Load throws it stays set and later calls return at the first
					// check; if Resolve throws it stays null and the next call tries again.
					try
					{
						FormatSpec = Container.Resolve<FormatSpecViewModel>();
						FormatSpec.Load();
					}
					catch (System.Exception exc)
					{
						this.Logger.GetLogger(this).ErrorException("AutocompleteFieldFormatViewModel error in Load", exc);
					}
				}
			}
		}

		private void SetSelection()
		{
			// Wait(0) takes the semaphore without blocking, or returns false if it is already
			// held. That happens when setting SelectedFormatSpecEntry below assigns FormatString,
			// whose setter calls back into SetSelection; the nested call then does nothing, which
			// ends the loop.
			if (_reentrancySemaphore.Wait(0))
			{
				// Empty or whitespace text clears the entry but leaves SelectedFormatSpecGroup as
				// it was.
				if (String.IsNullOrWhiteSpace(FormatString))
				{
					SelectedFormatSpecEntry = null;
				}
				else
				{
					FormatSpecGroupViewModel formatSpecGroup;
					FormatSpecEntryViewModel formatSpecEntry;
					// Example: the user types "##0.00"; if TryFindFormat reports a group and entry
					// for it, both become selected, and the entry's setter copies its string back,
					// which the ordinal check or the held semaphore stops from looping.
					if (FormatSpec.TryFindFormat(FormatString, out formatSpecGroup, out formatSpecEntry))
					{
						this.SelectedFormatSpecGroup = formatSpecGroup;
						this.SelectedFormatSpecEntry = formatSpecEntry;
					}
					else
					{
						// No match clears the entry, and FormatString keeps the unmatched text.
						SelectedFormatSpecEntry = null;
					}
				}

				_reentrancySemaphore.Release();
			}
		}

		private void OnSeizeFocus()
		{
			// Copying the delegate to a local avoids a null call if the last subscriber detaches
			// between the check and the call.
			var handler = SeizeFocusEvent;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
