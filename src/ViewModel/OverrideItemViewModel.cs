/*
 * Holds the editable state of one override entry: key, descriptions, value, quoting flag, data
 * type and current value. Most setters also set IsChanged, which this class only ever sets to
 * true. SetCurrentValue normalises date text before storing it as the current value.
 */
using System;
using System.ComponentModel;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Microsoft.Practices.Prism.Commands;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
	public class OverrideItemViewModel : BaseViewModel
	{
		private DelegateCommand _toggleDoShowExtendedDescriptionCommand;

		private string _key;

		private string _description;

		private string _extendedDescription;

		private bool _doShowExtendedDescription;

		private string _value;

		private bool _isValueQuoted;

		private FieldDataTypeEnum _fieldDataType;

		private string _currentValue;

		/// <summary>
		/// Set to true by the setters of the command, ExtendedDescription,
		/// DoShowExtendedDescription, Value, IsValueQuoted and FieldDataType. Key, Description and
		/// CurrentValue leave it alone. Because the constructor assigns IsValueQuoted and the
		/// command, a new instance already reports IsChanged as true.
		/// </summary>
		private bool _isChanged;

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
				this.IsChanged = true;
				base.OnPropertyChanged("ToggleDoShowExtendedDescriptionCommand");
			}
		}

		public string Key
		{
			get
			{
				return this._key;
			}
			set
			{
				if (string.Equals(this._key, value, StringComparison.Ordinal))
				{
					return;
				}
				this._key = value;
				base.OnPropertyChanged("Key");
			}
		}

		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				if (string.Equals(this._description, value, StringComparison.Ordinal))
				{
					return;
				}
				this._description = value;
				base.OnPropertyChanged("Description");
			}
		}

		public string ExtendedDescription
		{
			get
			{
				return this._extendedDescription;
			}
			set
			{
				if (string.Equals(this._extendedDescription, value, StringComparison.Ordinal))
				{
					return;
				}
				this._extendedDescription = value;
				this.IsChanged = true;
				base.OnPropertyChanged("ExtendedDescription");
			}
		}

		public bool DoShowExtendedDescription
		{
			get
			{
				return this._doShowExtendedDescription;
			}
			set
			{
				if (this._doShowExtendedDescription == value)
				{
					return;
				}
				this._doShowExtendedDescription = value;
				this.IsChanged = true;
				base.OnPropertyChanged("DoShowExtendedDescription");
			}
		}

		public string Value
		{
			get
			{
				return this._value;
			}
			set
			{
				if (string.Equals(this._value, value, StringComparison.Ordinal))
				{
					return;
				}
				this._value = value;
				this.IsChanged = true;
				// HasValue is computed from Value and has no setter, so its notification has to be
				// raised here.
				base.OnPropertyChanged("HasValue");
				base.OnPropertyChanged("Value");
			}
		}

		public bool IsValueQuoted
		{
			get
			{
				return this._isValueQuoted;
			}
			set
			{
				if (this._isValueQuoted == value)
				{
					return;
				}
				this._isValueQuoted = value;
				this.IsChanged = true;
				base.OnPropertyChanged("IsValueQuoted");
			}
		}

		public bool HasValue
		{
			get
			{
				// A value made only of whitespace counts as no value.
				return !string.IsNullOrWhiteSpace(this.Value);
			}
		}

		public FieldDataTypeEnum FieldDataType
		{
			get
			{
				return this._fieldDataType;
			}
			set
			{
				if (this._fieldDataType == value)
				{
					return;
				}
				this._fieldDataType = value;
				this.IsChanged = true;
				base.OnPropertyChanged("FieldDataType");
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
				if (string.Equals(this._currentValue, value, StringComparison.Ordinal))
				{
					return;
				}
				this._currentValue = value;
				base.OnPropertyChanged("CurrentValue");
			}
		}

		public bool IsChanged
		{
			get
			{
				return this._isChanged;
			}
			set
			{
				if (this._isChanged == value)
				{
					return;
				}
				this._isChanged = value;
				base.OnPropertyChanged("IsChanged");
			}
		}

		public OverrideItemViewModel()
		{
			// Quoting is on by default.
			this.IsValueQuoted = true;
			this.ToggleDoShowExtendedDescriptionCommand = new DelegateCommand(delegate
			{
				this.DoShowExtendedDescription = !this.DoShowExtendedDescription;
			});
		}

		public void SetCurrentValue(string s)
		{
			DateTime d;
			// Normalising applies only to Date fields. A string that DateTime.TryParse accepts
			// under the current culture is stored as eight digits: year, month, day, with any time
			// part dropped. An unparsable string, or any other data type, is stored unchanged, so
			// CurrentValue can hold raw text even for a Date field.
			if (this.FieldDataType == FieldDataTypeEnum.Date && DateTime.TryParse(s, out d))
			{
				this.CurrentValue = d.ToString("yyyyMMdd");
				return;
			}
			this.CurrentValue = s;
		}
	}
}
