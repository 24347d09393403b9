using System;
using System.Globalization;
using System.Linq;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    /// <summary>
    /// Editor for typed dates: keeps the date and time text apart, checks each and passes the
    /// combined value to the base through UpdateDateTimeString, or null when either part fails.
    /// </summary>
    public class TypeADateEditorViewModel : BaseDateEditorViewModel
    {
        private string _userDateText;
        private string _userTimeText;
        private bool _isUserDateTextValid;
        private bool _isUserTimeTextValid;

        public TypeADateEditorViewModel(BaseDateEntryControlViewModel baseDateEntryControlViewModel) : base(baseDateEntryControlViewModel)
        {
            TimeEditor.PropertyChanged += TimeEditorOnPropertyChanged;
        }

        public override void Reset(UserInput.Interfaces.IUserActionContext context, DateTime? selectedDate)
        {
            base.Reset(context, selectedDate);
            // This initial value is always replaced by the switch below, because the default
            // branch catches every mode not listed.
            var formatString = "yyyyMMdd hh\\:mm\\:ss";
            switch (IntradayMode)
            {
                case FbIntradayModeEnum.None:
                default:
                    // Without an intraday mode the format is only the culture's short date
                    // pattern, so GetFormattedTime falls back to its fixed 24-hour rendering.
                    formatString = DateTimeFormatInfo.CurrentInfo != null && DateTimeFormatInfo.CurrentInfo.ShortDatePattern != null ? DateTimeFormatInfo.CurrentInfo.ShortDatePattern : "MM/dd/yyyy";
                    break;

                case FbIntradayModeEnum.IntradayHoursAndMinutes:
                    // The time part is appended after a single space, and GetFormattedDate and
                    // GetFormattedTime split on that space to separate the date from the time.
                    formatString = DateTimeFormatInfo.CurrentInfo != null && DateTimeFormatInfo.CurrentInfo.ShortDatePattern != null ? DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " hh\\:mm" : "MM/dd/yyyy hh\\:mm";
                    break;

                case FbIntradayModeEnum.IntradayHoursAndMinutesAndSeconds:
                    formatString = DateTimeFormatInfo.CurrentInfo != null && DateTimeFormatInfo.CurrentInfo.ShortDatePattern != null ? DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " hh\\:mm\\:ss" : "MM/dd/yyyy hh\\:mm\\:ss";
                    break;
            }
            // Setting both texts triggers the parse twice through the setters; the explicit call
            // below still runs a parse when neither text changed.
            UserDateText = GetFormattedDate(selectedDate, formatString);
            UserTimeText = GetFormattedTime(selectedDate, formatString);
            DateOrTimeTextUpdated();
        }

        public string UserDateText
        {
            get { return _userDateText; }
            set
            {
                // Ordinal comparison means a change in case alone still counts as an edit and
                // triggers a re-parse.
                if (string.Equals(_userDateText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _userDateText = value;
                OnPropertyChanged("UserDateText");
                DateOrTimeTextUpdated();
            }
        }

        public string UserTimeText
        {
            get { return _userTimeText; }
            set
            {
                if (string.Equals(_userTimeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _userTimeText = value;
                OnPropertyChanged("UserTimeText");
                DateOrTimeTextUpdated();
            }
        }

        public bool IsUserDateTextValid
        {
            get { return _isUserDateTextValid; }
            set
            {
                if (_isUserDateTextValid == value) { return; }
                _isUserDateTextValid = value;
                OnPropertyChanged("IsUserDateTextValid");
            }
        }

        public bool IsUserTimeTextValid
        {
            get { return _isUserTimeTextValid; }
            set
            {
                if (_isUserTimeTextValid == value) { return; }
                _isUserTimeTextValid = value;
                OnPropertyChanged("IsUserTimeTextValid");
            }
        }

        /// <summary>
        /// If this is true, no time editor controls are shown and the time elements are set to the base
        /// arbitrary value. Otherwise, a time editor is put in place where the user can edit the precise time
        /// for intraday queries.
        /// </summary>
        public bool IsTimeEditorVisible
        {
            // Derived from IntradayMode; the setter stores nothing and only raises the change
            // notification when the value differs.
            get
            {
                return IntradayMode != FbIntradayModeEnum.None;
            }
            set
            {
                if (IsTimeEditorVisible == value) { return; }

                OnPropertyChanged("IsTimeEditorVisible");
            }
        }

        /// <summary>
        /// Pushes the parsed value to the base, or null so the base sees no date while the text is
        /// invalid.
        /// </summary>
        private void DateOrTimeTextUpdated()
        {
            DateTime date;
            if (TryParseDateString(_userDateText, _userTimeText, out date))
            {
                UpdateDateTimeString(date);
            }
            else
            {
                UpdateDateTimeString(null);
            }
        }

        /// <summary>
        /// Sets both validity flags as a side effect. dt holds the parsed date even when the method
        /// returns false.
        /// </summary>
        private bool TryParseDateString(string dateString, string timeString, out DateTime dt)
        {
            dateString = (dateString ?? string.Empty).Trim();

            //HACK.
            //DateTime.TryParse() does not support a shortened date string of YYYYMMDD, but it
            //is supported elsewhere so to muddle it in here for now for the Date Editor
            if (dateString.All(char.IsDigit))
            {
                // Eight digits are read as yyyyMMdd, for example "20240315" becomes "2024-03-15",
                // which DateTime.TryParse accepts. Other digit-only lengths are passed through
                // unchanged.
                if (dateString.Length == 8)
                {
                    dateString = $"{dateString.Substring(0, 4)}-{dateString.Substring(4, 2)}-{dateString.Substring(6, 2)}";
                }
            }

            DateTime dateOnly;
            IsUserDateTextValid = DateTime.TryParse(dateString, out dateOnly);

            // Digit-only time text of four or six characters is split into pairs, for example
            // "0930" becomes "09:30" and "093015" becomes "09:30:15".
            if (IntradayMode != FbIntradayModeEnum.None)
            {
                timeString = (timeString ?? string.Empty).Trim();
                if (timeString.All(char.IsDigit))
                {
                    if (timeString.Length == 4)
                    {
                        timeString = string.Format("{0}:{1}", timeString.Substring(0, 2), timeString.Substring(2, 2));
                    }
                    else if (timeString.Length == 6)
                    {
                        timeString = string.Format("{0}:{1}:{2}", timeString.Substring(0, 2), timeString.Substring(2, 2), timeString.Substring(4, 2));
                    }
                }

                // DateTime.TryParse() is too smart about time: for instance, it will accept "12" as noon, 
                // "noon" is an acceptable setting, etc.
                TimeSpan ts2;
                IsUserTimeTextValid = TryParseMilitaryTime(timeString, out ts2);

                if (IsUserTimeTextValid)
                {
                    // The time is added only when the date parsed, since a failed date parse
                    // leaves dateOnly as DateTime.MinValue.
                    dateOnly = dateOnly.Add(ts2); 
                }
            }
            else
            {
                // We never care about the validity of the time if there is no intraday going on.
                IsUserTimeTextValid = true;
            }

            dt = dateOnly;
            return IsUserDateTextValid && IsUserTimeTextValid;
        }

        /// <summary>
        /// Parse a military time into a time span.
        /// </summary>
        /// <param name="timeString">string formulated like hh:mm</param>
        /// <param name="timeSpan">timespan result</param>
        private bool TryParseMilitaryTime(string timeString, out TimeSpan timeSpan)
        {
            if (timeString == null)
            {
                throw new ArgumentNullException("timeString");
            }

            timeString = (timeString ?? string.Empty).Trim();
            // Any part that is missing stays 0; a part that fails to parse makes this return false.
            // For example "9" gives 09:00:00, and the empty string gives midnight.
            int h = 0;
            int m = 0;
            int s = 0;
            bool ok = true;
            if (timeString.Length == 0) { timeSpan = TimeSpan.Zero; return true; }

            string[] toks = timeString.Split(new char[] { ':' });
            if (toks.Length > 0)
            {
                ok = int.TryParse(toks[0].Trim(), out h);

                if (toks.Length > 1)
                {
                    ok = ok && int.TryParse(toks[1].Trim(), out m);

                    if (toks.Length > 2)
                    {
                        ok = ok && int.TryParse(toks[2].Trim(), out s);
                    }
                }
            }

            // Values out of range fail rather than roll over: "25:00" is rejected.
            if (!ok || h < 0 || h > 23 || m < 0 || m > 59 || s < 0 || s > 59)
            {
                timeSpan = TimeSpan.Zero;
                return false;
            }
            timeSpan = new TimeSpan(0, h, m, s);
            return true;
        }

        private string GetFormattedDate(DateTime? dt, string format)
        {
            if (format == null) { throw new ArgumentNullException("format"); }

            if (!dt.HasValue)
            {
                return string.Empty;
            }

            // Splitting on a space takes the date pattern ahead of the first space. Split never
            // returns an empty array, so the else branch is not reached.
            var dateTimeToks = format.Split(new[] { ' ' });
            if (dateTimeToks.Length > 0)
            {
                return dt.Value.Date.ToString(dateTimeToks[0]);
            }
            else
            {
                return dt.Value.Date.ToString(format);
            }
        }

        /// <summary>
        /// Gives a formatted time from a date time formatted string without any of the date portion.
        /// </summary>
        private string GetFormattedTime(DateTime? dt, string format)
        {
            if (format == null) { throw new ArgumentNullException("format"); }

            if (!dt.HasValue)
            {
                return string.Empty;
            }

            var dateTimeToks = format.Split(new [] { ' '});
            if (dateTimeToks.Length > 1)
            {
                // A TimeSpan format needs the colons escaped, which is why the time patterns in
                // Reset use "hh\\:mm". In a TimeSpan format, hh covers 0 to 23.
                return dt.Value.TimeOfDay.ToString(dateTimeToks[1]);
            }
            else
            {
                // When the format has no time part, the time is taken from a fixed 24-hour
                // rendering, for example "14:05:00".
                var result = dt.Value.ToString("yyyy/MM/dd HH:mm:ss");
                int idx = result.IndexOf(' ');
                if (idx >= 0 && idx < result.Length-1)
                {
                    return result.Substring(idx + 1);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Date or time changed in the internal time editor. Update.
        /// </summary> 
        private void TimeEditorOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
           DateOrTimeTextUpdated();
        }
    }
}
