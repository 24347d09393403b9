/*
 * Holds the hour, minute and second values of a time entry and turns them into a TimeSpan.
 * IntradayMode drives two derived flags: IsTimeEditorVisible is false only in Calendar mode, and
 * IsSecondsVisible is true only in Seconds mode. Reset takes the mode from the user action context
 * and zeroes the three values.
 */
using System;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class TimeEditorViewModel : BaseViewModel
    {
        #region Private Members

        private FbIntradayModeEnum _intradayMode;

        private double _hours;

        private double _minutes;

        private double _seconds;

        #endregion //Private Members

        #region Public Constructors
        public TimeEditorViewModel(FbIntradayModeEnum intradayMode)
        {
            IntradayMode = intradayMode;
        }

        #endregion //Public Constructors

        #region Public Propertyies

        public FbIntradayModeEnum IntradayMode
        {
            get { return _intradayMode; }
            set
            {
                if (_intradayMode == value)
                    return;

                _intradayMode = value;
                // Both visibility flags are derived from the mode, so they are announced here
                // whenever the mode changes.
                OnPropertyChanged("IsTimeEditorVisible");
                OnPropertyChanged("IsSecondsVisible");
                OnPropertyChanged("IntradayMode");
            }
        }

        public double Hours
        {
            get { return _hours; }
            set
            {
                if (_hours == value)
                    return;

                _hours = value;
                OnPropertyChanged("Hours");
            }
        }

        public double Minutes
        {
            get { return _minutes; }
            set
            {
                if (_minutes == value)
                    return;

                _minutes = value;
                OnPropertyChanged("Minutes");
            }
        }

        public double Seconds
        {
            get { return _seconds; }
            set
            {
                if (_seconds == value)
                    return;

                _seconds = value;
                OnPropertyChanged("Seconds");
            }
        }

        public bool IsTimeEditorVisible
        {
            get { return !IntradayMode.Equals(FbIntradayModeEnum.Calendar); }
            // The setter stores nothing. The value stays derived from IntradayMode, and an
            // assignment that differs only raises a change notification so bindings re-read the
            // getter.
            set { if (IsTimeEditorVisible == value) return; OnPropertyChanged("IsTimeEditorVisible"); }
        }

        public bool IsSecondsVisible
        {
            get { return IntradayMode.Equals(FbIntradayModeEnum.Seconds); }
            set { if (IsSecondsVisible == value) return; OnPropertyChanged("IsSecondsVisible"); }
        }
        #endregion //Public Propertyies

        #region Public Methods
        public virtual void Reset(IUserActionContext context)
        {
            IntradayMode = context.IntradayMode;
            // Each setter raises its notification only if its value was not already zero.
            Hours = 0;
            Minutes = 0;
            Seconds = 0;
        }

        public TimeSpan GetTimeSpan()
        {
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 hours gives
            // 2 and 3.5 gives 4. The TimeSpan constructor folds oversized parts into larger units,
            // so 90 minutes becomes 1 h 30 min. No range is enforced on the values.
            return new TimeSpan(0, Convert.ToInt32(Hours), Convert.ToInt32(Minutes), Convert.ToInt32(Seconds));
        }
        #endregion //Public Methods
    }
}
