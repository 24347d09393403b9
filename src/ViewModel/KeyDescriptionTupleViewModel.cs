/*
 * Wraps one KeyDescriptionTuple for binding. Almost every property reads from and writes into the
 * tuple held in _kdt, and raises a change notification only when the value actually differs;
 * IsSelected and CurrentValue are kept on the view model alone. There are two commands. The first
 * shows or hides the extended description and, when the text is missing, requests it through a
 * user action. The second opens help, either by publishing StartProcessEvent for link-like ids or
 * by sending a ShowHelp user action. Both commands send through EventAggregator, which Unity
 * injects after construction, so it must be set before either command sends anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
	public class KeyDescriptionTupleViewModel : BaseViewModel
	{
		/// <summary>
		/// The wrapped tuple, set once in the constructor. The Kdt property cannot replace it.
		/// </summary>
		private KeyDescriptionTuple _kdt;

		private DelegateCommand _toggleDoShowExtendedDescriptionCommand;

		private DelegateCommand _helpCommand;

		private bool _isSelected;

		private string _currentValue;

		public DelegateCommand ToggleDoShowExtendedDescriptionCommand
		{
			get
			{
				return this._toggleDoShowExtendedDescriptionCommand;
			}
			set
			{
				if (object.ReferenceEquals(this._toggleDoShowExtendedDescriptionCommand, value))
				{
					return;
				}
				this._toggleDoShowExtendedDescriptionCommand = value;
				base.OnPropertyChanged("ToggleDoShowExtendedDescriptionCommand");
			}
		}

		public DelegateCommand HelpCommand
		{
			get
			{
				return this._helpCommand;
			}
			set
			{
				if (object.ReferenceEquals(this._helpCommand, value))
				{
					return;
				}
				this._helpCommand = value;
				base.OnPropertyChanged("HelpCommand");
			}
		}

		[Dependency]
		public IEventAggregator EventAggregator { get; set; }

		public KeyDescriptionTuple Kdt
		{
			get
			{
				return this._kdt;
			}
			set
			{
				// Assigning the same tuple does nothing. Any other value throws
				// NotImplementedException, so the wrapper stays bound to the tuple it was built
				// with.
				if (this._kdt == value)
				{
					return;
				}
				throw new NotImplementedException("Kdt property is not settable");
			}
		}

		public bool IsSelected
		{
			get
			{
				return this._isSelected;
			}
			set
			{
				if (this._isSelected == value)
				{
					return;
				}
				this._isSelected = value;
				base.OnPropertyChanged("IsSelected");
			}
		}

		public string Key
		{
			get
			{
				return this._kdt.Key;
			}
			set
			{
				// This setter follows the same pattern as the other tuple-backed setters: it
				// compares against the tuple's current value (ordinal comparison for strings) and
				// writes to the tuple and notifies only when the values differ.
				if (string.Equals(this.Key, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.Key = value;
				base.OnPropertyChanged("Key");
			}
		}

		public string DisplayName
		{
			get
			{
				return this._kdt.DisplayName;
			}
			set
			{
				if (string.Equals(this.DisplayName, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.DisplayName = value;
				base.OnPropertyChanged("DisplayName");
			}
		}

		public string Description
		{
			get
			{
				return this._kdt.Description;
			}
			set
			{
				if (string.Equals(this.Description, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.Description = value;
				base.OnPropertyChanged("Description");
			}
		}

		public string Category
		{
			get
			{
				return this._kdt.Category;
			}
			set
			{
				if (string.Equals(this.Category, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.Category = value;
				base.OnPropertyChanged("Category");
			}
		}

		public string Header
		{
			get
			{
				return this._kdt.Header;
			}
			set
			{
				if (string.Equals(this.Header, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.Header = value;
				base.OnPropertyChanged("Header");
			}
		}

		public string ExtendedDescription
		{
			get
			{
				return this._kdt.ExtendedDescription;
			}
			set
			{
				if (string.Equals(this.ExtendedDescription, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.ExtendedDescription = value;
				base.OnPropertyChanged("ExtendedDescription");
			}
		}

		public bool DoShowExtendedDescription
		{
			get
			{
				return this._kdt.DoShowExtendedDescription;
			}
			set
			{
				if (this.DoShowExtendedDescription == value)
				{
					return;
				}
				this._kdt.DoShowExtendedDescription = value;
				base.OnPropertyChanged("DoShowExtendedDescription");
			}
		}

		public string AltValue
		{
			get
			{
				return this._kdt.AltValue;
			}
			set
			{
				if (string.Equals(this.AltValue, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.AltValue = value;
				base.OnPropertyChanged("AltValue");
			}
		}

		public string CurrentValue
		{
			get
			{
				return this._currentValue;
			}
			set
			{
				// CurrentValue is stored in this view model, not in the tuple, so it never reaches
				// _kdt.
				if (string.Equals(this._currentValue, value, StringComparison.Ordinal))
				{
					return;
				}
				this._currentValue = value;
				base.OnPropertyChanged("CurrentValue");
			}
		}

		/// <summary>
		/// No setter and no notification. A later change to the tuple's IsRealtime is not signalled
		/// by this view model.
		/// </summary>
		public bool IsRealtime
		{
			get
			{
				return this._kdt.IsRealtime;
			}
		}

		public bool IsOverride
		{
			get
			{
				return this._kdt.IsOverride;
			}
			set
			{
				if (this.IsOverride == value)
				{
					return;
				}
				this._kdt.IsOverride = value;
				base.OnPropertyChanged("IsOverride");
			}
		}

		public bool CanHaveOverrides
		{
			get
			{
				return this._kdt.CanHaveOverrides;
			}
			set
			{
				if (this.CanHaveOverrides == value)
				{
					return;
				}
				this._kdt.CanHaveOverrides = value;
				base.OnPropertyChanged("CanHaveOverrides");
			}
		}

		public FieldDataTypeEnum FieldDataType
		{
			get
			{
				return this._kdt.FieldDataType;
			}
			set
			{
				if (this.FieldDataType == value)
				{
					return;
				}
				this._kdt.FieldDataType = value;
				base.OnPropertyChanged("FieldDataType");
			}
		}

		public KeyDescriptionActionEnum Action
		{
			get
			{
				return this._kdt.Action;
			}
			set
			{
				if (this.Action == value)
				{
					return;
				}
				this._kdt.Action = value;
				base.OnPropertyChanged("Action");
			}
		}

		public bool IsNotFilterable
		{
			get
			{
				return this._kdt.IsNotFilterable;
			}
			set
			{
				if (this.IsNotFilterable == value)
				{
					return;
				}
				this._kdt.IsNotFilterable = value;
				base.OnPropertyChanged("IsNotFilterable");
			}
		}

		public bool IsValueLiteral
		{
			get
			{
				return this._kdt.IsValueLiteral;
			}
			set
			{
				if (this.IsValueLiteral == value)
				{
					return;
				}
				this._kdt.IsValueLiteral = value;
				base.OnPropertyChanged("IsValueLiteral");
			}
		}

		public bool IsDefaultValue
		{
			get
			{
				return this._kdt.IsDefaultValue;
			}
			set
			{
				if (this.IsDefaultValue == value)
				{
					return;
				}
				this._kdt.IsDefaultValue = value;
				base.OnPropertyChanged("IsDefaultValue");
			}
		}

		public bool IsExactMatch
		{
			get
			{
				return this._kdt.IsExactMatch;
			}
			set
			{
				if (this.IsExactMatch == value)
				{
					return;
				}
				this._kdt.IsExactMatch = value;
				base.OnPropertyChanged("IsExactMatch");
			}
		}

		public string BbHelpId
		{
			get
			{
				return this._kdt.BbHelpId;
			}
			set
			{
				if (string.Equals(this.BbHelpId, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.BbHelpId = value;
				base.OnPropertyChanged("BbHelpId");
			}
		}

		public Dictionary<FunctionFlavorEnum, string> BbHelpIds
		{
			get
			{
				return this._kdt.BbHelpIds;
			}
			set
			{
				// Compared by reference, so a different dictionary with identical entries still
				// counts as a change.
				if (object.ReferenceEquals(this.BbHelpIds, value))
				{
					return;
				}
				this._kdt.BbHelpIds = value;
				base.OnPropertyChanged("BbHelpIds");
			}
		}

		public string BbHelpTooltip
		{
			get
			{
				return this._kdt.BbHelpTooltip;
			}
			set
			{
				if (string.Equals(this.BbHelpTooltip, value, StringComparison.Ordinal))
				{
					return;
				}
				this._kdt.BbHelpTooltip = value;
				base.OnPropertyChanged("BbHelpTooltip");
			}
		}

		public int Id
		{
			get
			{
				return this._kdt.Id;
			}
			set
			{
				if (this.Id == value)
				{
					return;
				}
				this._kdt.Id = value;
				base.OnPropertyChanged("Id");
			}
		}

		public BqlFieldDataTypeEnum BqlFieldDataType
		{
			get
			{
				return this._kdt.BqlFieldDataType;
			}
			set
			{
				if (this.BqlFieldDataType == value)
				{
					return;
				}
				this._kdt.BqlFieldDataType = value;
				base.OnPropertyChanged("BqlFieldDataType");
			}
		}

		public KeyDescriptionTupleViewModel(KeyDescriptionTuple kdt)
		{
			this._kdt = kdt;
			this.ToggleDoShowExtendedDescriptionCommand = new DelegateCommand(delegate
			{
				// The flag is flipped first, so the fetch below can only happen when the
				// description goes from hidden to shown.
				this.DoShowExtendedDescription = !this.DoShowExtendedDescription;
				// A request is sent only when showing the description, the text is blank and Id is
				// nonzero. The placeholder is non-blank, so later toggles send nothing while it
				// remains. Example: with Id 42 and an empty description, the first toggle shows
				// "Getting details..." and sends GetExtendedDescription with freight 42; toggling
				// off and on again sends nothing. An Id of 0 never triggers a request.
				if (this.DoShowExtendedDescription && string.IsNullOrWhiteSpace(this.ExtendedDescription) && this.Id != 0)
				{
					this.ExtendedDescription = "Getting details...";
					UserActionSender.SendUserAction(this.EventAggregator, new UserActionData
					{
						UserAction = UserActionEnum.GetExtendedDescription,
						Freight = this.Id
					});
				}
			});

			this.HelpCommand = new DelegateCommand(delegate {
				// Unlike the help command in HintViewModel, a blank BbHelpId stops here even when
				// BbHelpIds is set.
				if (string.IsNullOrWhiteSpace(this.BbHelpId)) {
					return;
				}
				else {
					if (this.BbHelpId.StartsWith ("bbg://", StringComparison.InvariantCultureIgnoreCase)
						|| this.BbHelpId.StartsWith ("http://", StringComparison.InvariantCultureIgnoreCase)
						|| this.BbHelpId.StartsWith ("https://", StringComparison.InvariantCultureIgnoreCase)) {
						this.EventAggregator.GetEvent<StartProcessEvent> ().Publish (this.BbHelpId.Trim ());
						return;
					}
					
					// Ids without a matching prefix go out as a ShowHelp action. The per-flavor
					// dictionary is used when present; otherwise the single id is used.
					if (this.BbHelpIds != null) {
						UserActionSender.SendUserAction (this.EventAggregator, new UserActionData {
							UserAction = UserActionEnum.ShowHelp,
							Freight = this.BbHelpIds
						});
						return;
					}
					
					if (!string.IsNullOrWhiteSpace (this.BbHelpId)) {
						UserActionSender.SendUserAction (this.EventAggregator, new UserActionData {
							UserAction = UserActionEnum.ShowHelp,
							Freight = this.BbHelpId
						});
					}
				}
			});
		}
	}
}
