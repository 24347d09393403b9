/*
 * Base view model for date editors: it formats a chosen date as text for the current intraday mode
 * and reports that text to listeners. The constructor copies the intraday mode from the entry
 * control view model and builds a TimeEditorViewModel for that mode. Subclasses call
 * UpdateDateString or UpdateDateTimeString, which format the value with ValueFormatString and
 * raise SelectedDateChanged. Reset re-reads the mode from the user action context and resets the
 * time editor.
 */
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System;
using System.Globalization;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public abstract class BaseDateEditorViewModel : BaseViewModel
    {
        /// <summary>
        /// Entry control view model passed at construction, kept for subclasses.
        /// </summary>
        protected BaseDateEntryControlViewModel _baseDateEntryControlViewModel;

        protected BaseDateEditorViewModel(BaseDateEntryControlViewModel baseDateEntryControlViewModel)
        {
            _baseDateEntryControlViewModel = baseDateEntryControlViewModel;
            // The mode must be set before the time editor is created, because TimeEditorViewModel
            // is built with it.
            IntradayMode = baseDateEntryControlViewModel.IntradayMode;
            TimeEditor = new TimeEditorViewModel(IntradayMode);
        }

        private TimeEditorViewModel _timeEditor;

        public TimeEditorViewModel TimeEditor
        {
            get
            {
                return _timeEditor;
            }
            set
            {
                if (_timeEditor == value)
                {
                    return;
                }
                _timeEditor = value;
                OnPropertyChanged("TimeEditor");
            }
        }

        /// <summary>
        /// Derived from IntradayMode and the current culture's short date pattern, with HH for
        /// 24-hour time. For example, with a short pattern of "M/d/yyyy", Minute mode gives
        /// "M/d/yyyy HH:mm" and Second mode gives "M/d/yyyy HH:mm:ss". If CurrentInfo or its
        /// pattern is null, a fixed month/day/year pattern is used. Unknown modes are treated like
        /// None.
        /// </summary>
        public string ValueFormatString
        {
            get
            {
                switch (IntradayMode)
                {
                    case FbIntradayModeEnum.None:
                        return DateTimeFormatInfo.CurrentInfo != null && DateTimeFormatInfo.CurrentInfo.ShortDatePattern != null
                            ? DateTimeFormatInfo.CurrentInfo.ShortDatePattern
                            : "MM/dd/yyyy";
                    case FbIntradayModeEnum.Minute:
                        return DateTimeFormatInfo.CurrentInfo != null && DateTimeFormatInfo.CurrentInfo.ShortDatePattern != null
                            ? DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " HH:mm"
                            : "MM/dd/yyyy HH:mm";
                    case FbIntradayModeEnum.Second:
                        return DateTimeFormatInfo.CurrentInfo != null && DateTimeFormatInfo.CurrentInfo.ShortDatePattern != null
                            ? DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " HH:mm:ss"
                            : "MM/dd/yyyy HH:mm:ss";
                    default:
                        return DateTimeFormatInfo.CurrentInfo != null && DateTimeFormatInfo.CurrentInfo.ShortDatePattern != null
                            ? DateTimeFormatInfo.CurrentInfo.ShortDatePattern
                            : "MM/dd/yyyy";
                }
            }
            // The value is not stored, since the getter always derives the string from
            // IntradayMode. This setter only raises a change notification when the given string
            // differs from the derived one.
            set
            {
                if (string.Equals(ValueFormatString, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanged("ValueFormatString");
            }
        }

        private FbIntradayModeEnum _intradayMode;

        public FbIntradayModeEnum IntradayMode
        {
            get
            {
                return _intradayMode;
            }
            set
            {
                if (_intradayMode == value)
                {
                    return;
                }
                _intradayMode = value;
                // ValueFormatString is computed from the mode, so bindings to it are notified as
                // well.
                OnPropertyChanged("ValueFormatString");
                OnPropertyChanged("IntradayMode");
            }
        }

        /// <summary>
        /// Only the mode and the existing TimeEditor are updated here; overrides may use
        /// selectedDate.
        /// </summary>
        public virtual void Reset(IUserActionContext context, DateTime? selectedDate)
        {
            IntradayMode = context.IntradayMode;
            // The existing TimeEditor is reset from the context rather than replaced.
            TimeEditor.Reset(context);
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to move their own selection.
        /// </summary>
        public virtual void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
        }

        #region Private Methods

        #region Update the selected datetime 

        /*

        Purpose: DateEditorViewModel and DateTimeEditorViewModel need common code to set the selected datetime property.
  
        UpdateDateString is for the date editor VM and UpdateDateTimeString is for the date time editor VM

        */
 
        protected void UpdateDateString(DateTime? dateTime)
        {
            // The time of day is dropped from the incoming value. In Minute or Second mode, the
            // time from the time editor is added back. For example, an incoming value at 15:30
            // with the time editor at 09:45 is formatted as that day at 09:45.
            string selectedDate = null;
            if (dateTime != null)
            {
                DateTime dt = ((DateTime)dateTime).Date;
                if (this.IntradayMode != FbIntradayModeEnum.None)
                {
                    TimeSpan timespan = this.TimeEditor.GetTimeSpan();
                    dt = dt.Add(timespan);
                }
                selectedDate = dt.ToString(this.ValueFormatString);
            }
            // OK is enabled whenever a value was supplied; null sends a null string with OK
            // disabled.
            OnSelectedDateChanged(selectedDate, dateTime != null);
        }

        protected void UpdateDateTimeString(DateTime? dateTime)
        {
            string selectedDate = null; 
            if (dateTime != null)
            {
                // Unlike UpdateDateString, this keeps the time carried by the value itself and
                // ignores the time editor.
                selectedDate = ((DateTime)dateTime).ToString(this.ValueFormatString);
            }
            OnSelectedDateChanged(selectedDate, dateTime != null);
        }

        public event EventHandler<SelectedDateChangedArgs> SelectedDateChanged;

        protected void OnSelectedDateChanged(string dateString, bool isOkEnabled)
        {   

            // Checked so that raising the event with no subscribers does not throw.
            if (SelectedDateChanged != null)
            {
                 SelectedDateChanged(this, 
                     new SelectedDateChangedArgs() {DateString = dateString, IsOkEnabled = isOkEnabled});  
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    ///  Argument passed into selected date changed event, passing down the new selected date 
    /// </summary>
    public class SelectedDateChangedArgs : EventArgs
    {
        public SelectedDateChangedArgs()
        {
        }

        /// <summary>
        /// Formatted date, or null when no date is selected.
        /// </summary>
        public string DateString { get; set; }
        /// <summary>
        /// True only when a date was supplied to the update method that raised the event.
        /// </summary>
        public bool IsOkEnabled { get; set; }
    }
}
