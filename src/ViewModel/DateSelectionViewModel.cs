/*
 * Backs a dialog in which the user builds a short date code from up to four dropdown choices plus
 * a count and a year, and passes that code on through Prism's event aggregator. Every setter for a
 * selection, NumberOf or Year calls SetState. SetState recomputes which inputs are visible and the
 * count's upper limit, then decides through SetIsEnabled whether OK is enabled. Changing the first
 * selection also runs Reset, so the later choices start over. On OK the selections are turned into
 * text in order: the first, then the second, or the third and fourth for Back. That text is sent
 * as an autocomplete selection and the dialog closes; Cancel only closes it.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.Util;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>
    /// Holds the selection state of the date selection dialog and builds the resulting date expression.
    /// </summary>
    public class DateSelectionViewModel : BaseViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes the <see cref="DateSelectionViewModel"/> class.
        /// </summary>
        public DateSelectionViewModel()
        {
            // Both commands use EventAggregator, so it must be injected before either command
            // runs.
            CancelCommand = new DelegateCommand(DoCancelCommand);
            OkCommand = new DelegateCommand(DoOkCommand);
            // The collections are new lists, but their items are the shared static point
            // instances. The selected items are compared against these same instances.
            Selection1Items = new ObservableCollection<DateSelectionPoint>(_dataSelection1Points);
            Selection2Items = new ObservableCollection<DateSelectionPoint>(_dataSelection2Points);
            Selection3Items = new ObservableCollection<DateSelectionPoint>(_dataSelection3Points);
            Selection4Items = new ObservableCollection<DateSelectionPoint>(_dataSelection4Points);
            // This is assigned last. The field is still null here, so the setter runs Reset and
            // SetState, which fill selections 2 to 4 with their "Select..." entries. Later
            // SetState and SetIsEnabled calls read those selections and rely on them not being
            // null.
            SelectedSelection1Item = _dataSelection1Points[0];
        }

        #endregion
        
        #region BindingProperties
        
        /// <summary>
        /// These are first-level choices, each with the leading character it adds to the code.
        /// Fiscal and Calendar lead to the second list, and Back ('-') leads to the third and
        /// fourth lists.
        /// </summary>
        private static DateSelectionPoint[] _dataSelection1Points =
            new DateSelectionPoint[] {
                new DateSelectionPoint(DateSelectionItemEnum.None, "Select..."),
                new DateSelectionPoint(DateSelectionItemEnum.Fiscal, "Fiscal", 'F'),
                new DateSelectionPoint(DateSelectionItemEnum.Calendar, "Calendar", 'C'),
                new DateSelectionPoint(DateSelectionItemEnum.Back, "Back", '-')
            };

        /// <summary>
        /// The last argument is the upper limit used for NumberOf: 4 for Quarter and 2 for
        /// Semi-annual Period. The Year entry's limit is the current year, read once when the type
        /// is initialized.
        /// </summary>
        private static DateSelectionPoint[] _dataSelection2Points =
            new DateSelectionPoint[] {
                new DateSelectionPoint(DateSelectionItemEnum.None, "Select..."),
                new DateSelectionPoint(DateSelectionItemEnum.Quarter, "Quarter", 'Q', 4),
                new DateSelectionPoint(DateSelectionItemEnum.SemiAnnualPeriod, "Semi-annual Period", 'S', 2),
                new DateSelectionPoint(DateSelectionItemEnum.Year, "Years", 'Y', DateTime.Now.Year)
            };

        /// <summary>
        /// These are third-level choices, used only on the Back path; their character follows the
        /// count.
        /// </summary>
        private static DateSelectionPoint[] _dataSelection3Points =
            new DateSelectionPoint[] {
                new DateSelectionPoint(DateSelectionItemEnum.None, "Select..."),
                new DateSelectionPoint(DateSelectionItemEnum.Actual, "Actual", 'A'),
                new DateSelectionPoint(DateSelectionItemEnum.Calendar, "Calendar", 'C')
            };

        /// <summary>
        /// These are fourth-level choices, also only for Back. Every entry allows an unbounded
        /// count.
        /// </summary>
        private static DateSelectionPoint[] _dataSelection4Points =
            new DateSelectionPoint[] {
                new DateSelectionPoint(DateSelectionItemEnum.None, "Select...") {
                    // The "Select..." entry gets an unbounded limit as well. Choosing Back before
                    // picking a unit therefore gives NumberOfMaximumValue double.MaxValue instead
                    // of the entry's default limit.
                    MaxValue = double.MaxValue
                },
                new DateSelectionPoint(DateSelectionItemEnum.Day, "Days/s", 'D', double.MaxValue),
                new DateSelectionPoint(DateSelectionItemEnum.Week, "Weeks/s", 'W', double.MaxValue),
                new DateSelectionPoint(DateSelectionItemEnum.Week, "Months/s", 'M', double.MaxValue),
                new DateSelectionPoint(DateSelectionItemEnum.Week, "Quarter/s", 'Q', double.MaxValue),
                new DateSelectionPoint(DateSelectionItemEnum.Week, "Semi-annual Period/s", 'S', double.MaxValue),
                new DateSelectionPoint(DateSelectionItemEnum.Year, "Years/s", 'Y', double.MaxValue)
            };

        private DateSelectionPoint _selectedSelection1Item;

        private DateSelectionPoint _selectedSelection2Item;

        private DateSelectionPoint _selectedSelection3Item;

        private DateSelectionPoint _selectedSelection4Item;
        
        /// <summary>
        /// This year is appended to Fiscal or Calendar codes. SetIsEnabled requires it to be above
        /// 1900.
        /// </summary>
        private double _year;

        /// <summary>
        /// This is the period number for Quarter and Semi-annual Period, or the count for Back. It
        /// is formatted with G0 in the code.
        /// </summary>
        private double _numberOf;

        private IEventAggregator _eventAggregator;

        private DelegateCommand _cancelCommand;

        private DelegateCommand _okCommand;

        private ObservableCollection<DateSelectionPoint> _selection1ViewItems;

        private ObservableCollection<DateSelectionPoint> _selection2ViewItems;

        private ObservableCollection<DateSelectionPoint> _selection3ViewItems;

        private ObservableCollection<DateSelectionPoint> _selection4ViewItems;

        /// <summary>
        /// The six flags below drive the dialog's visibility and the OK button. SetState and
        /// SetIsEnabled recompute them from the selections.
        /// </summary>
        private bool _isSelection2Visible;

        private bool _isInYearVisible;

        private bool _isYearVisible;

        private bool _isSelectionNVisible;

        private bool _isNumberOfVisible;

        private bool _isOkEnabled;

        /// <summary>
        /// These are upper bounds exposed for the count and year inputs. SetState resets them to
        /// double.MaxValue and the current year on every pass.
        /// </summary>
        private double _numberOfMaximumValue;

        private double _yearMaximumValue;

        /// <summary>
        /// Unity fills this by property injection because of the Dependency attribute.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
            set
            {
                if (_eventAggregator == value)
                {
                    return;
                }
                _eventAggregator = value;
                OnPropertyChanged("EventAggregator");
            }
        }

        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (_cancelCommand == value)
                {
                    return;
                }
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        public DelegateCommand OkCommand
        {
            get { return _okCommand; }
            set
            {
                if (_okCommand == value)
                {
                    return;
                }
                _okCommand = value;
                OnPropertyChanged("OkCommand");
            }
        }

        public ObservableCollection<DateSelectionPoint> Selection1Items
        {
            get { return _selection1ViewItems; }
            set
            {
                if (_selection1ViewItems == value)
                {
                    return;
                }
                _selection1ViewItems = value;
                OnPropertyChanged("Selection1Items");
            }
        }

        public ObservableCollection<DateSelectionPoint> Selection2Items
        {
            get { return _selection2ViewItems; }
            set
            {
                if (_selection2ViewItems == value)
                {
                    return;
                }
                _selection2ViewItems = value;
                OnPropertyChanged("Selection2Items");
            }
        }

        public ObservableCollection<DateSelectionPoint> Selection3Items
        {
            get { return _selection3ViewItems; }
            set
            {
                if (_selection3ViewItems == value)
                {
                    return;
                }
                _selection3ViewItems = value;
                OnPropertyChanged("Selection3Items");
            }
        }

        public ObservableCollection<DateSelectionPoint> Selection4Items
        {
            get { return _selection4ViewItems; }
            set
            {
                if (_selection4ViewItems == value)
                {
                    return;
                }
                _selection4ViewItems = value;
                OnPropertyChanged("Selection4Items");
            }
        }

        public bool IsSelection2Visible
        {
            get { return _isSelection2Visible; }
            set
            {
                if (_isSelection2Visible == value)
                {
                    return;
                }
                _isSelection2Visible = value;
                OnPropertyChanged("IsSelection2Visible");
            }
        }

        public bool IsInYearVisible
        {
            get { return _isInYearVisible; }
            set
            {
                if (_isInYearVisible == value)
                {
                    return;
                }
                _isInYearVisible = value;
                OnPropertyChanged("IsInYearVisible");
            }
        }

        public bool IsYearVisible
        {
            get { return _isYearVisible; }
            set
            {
                if (_isYearVisible == value)
                {
                    return;
                }
                _isYearVisible = value;
                OnPropertyChanged("IsYearVisible");
            }
        }

        public bool IsSelectionNVisible
        {
            get { return _isSelectionNVisible; }
            set
            {
                if (_isSelectionNVisible == value)
                {
                    return;
                }
                _isSelectionNVisible = value;
                OnPropertyChanged("IsSelectionNVisible");
            }
        }

        public bool IsNumberOfVisible
        {
            get { return _isNumberOfVisible; }
            set
            {
                if (_isNumberOfVisible == value)
                {
                    return;
                }
                _isNumberOfVisible = value;
                OnPropertyChanged("IsNumberOfVisible");
            }
        }

        public bool IsOkEnabled
        {
            get { return _isOkEnabled; }
            set
            {
                if (_isOkEnabled == value)
                {
                    return;
                }
                _isOkEnabled = value;
                OnPropertyChanged("IsOkEnabled");
            }
        }

        public double NumberOf
        {
            get { return _numberOf; }
            set
            {
                if (_numberOf == value)
                {
                    return;
                }
                _numberOf = value;
                OnPropertyChanged("NumberOf");

                // Any change to the count re-evaluates visibility and OK. An unchanged value
                // returns early and does not.
                SetState();
            }
        }

        public double NumberOfMaximumValue
        {
            get { return _numberOfMaximumValue; }
            set
            {
                if (_numberOfMaximumValue == value)
                {
                    return;
                }
                _numberOfMaximumValue = value;
                OnPropertyChanged("NumberOfMaximumValue");
            }
        }

        public double Year
        {
            get { return _year; }
            set
            {
                if (_year == value)
                {
                    return;
                }
                _year = value;
                OnPropertyChanged("Year");

                // Any change to the year re-evaluates visibility and OK, just like NumberOf.
                SetState();
            }
        }

        public double YearMaximumValue
        {
            get { return _yearMaximumValue; }
            set
            {
                if (_yearMaximumValue == value)
                {
                    return;
                }
                _yearMaximumValue = value;
                OnPropertyChanged("YearMaximumValue");
            }
        }

        public DateSelectionPoint SelectedSelection1Item
        {
            get { return _selectedSelection1Item; }
            set
            {
                if (_selectedSelection1Item == value)
                {
                    return;
                }
                _selectedSelection1Item = value;
                OnPropertyChanged("SelectedSelection1Item");
                // Reset must come before SetState here, so the state is computed from the cleared
                // dependent selections. Reset's own setter calls run SetState several times with
                // partly reset values; this final call settles the state.
                Reset();
                SetState();
            }
        }

        public DateSelectionPoint SelectedSelection2Item
        {
            get { return _selectedSelection2Item; }
            set
            {
                if (_selectedSelection2Item == value)
                {
                    return;
                }
                _selectedSelection2Item = value;
                OnPropertyChanged("SelectedSelection2Item");
                // Changing the period type can change the count's limit and the year's visibility,
                // so state is recomputed.
                this.SetState();
            }
        }

        public DateSelectionPoint SelectedSelection3Item
        {
            get { return _selectedSelection3Item; }
            set
            {
                if (_selectedSelection3Item == value)
                {
                    return;
                }
                _selectedSelection3Item = value;
                OnPropertyChanged("SelectedSelection3Item");
                this.SetState();
            }
        }

        public DateSelectionPoint SelectedSelection4Item
        {
            get { return _selectedSelection4Item; }
            set
            {
                if (_selectedSelection4Item == value)
                {
                    return;
                }
                _selectedSelection4Item = value;
                OnPropertyChanged("SelectedSelection4Item");
                this.SetState();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Closing is done by publishing the dialog's identifier, and nothing is sent.
        /// </summary>
        private void DoCancelCommand()
        {
            EventAggregator.GetEvent<CloseDialogEvent>().Publish(ShowDialogEnum.DateSelectionDialog);
        }

        /// <summary>
        /// OK is meant to run only while IsOkEnabled is true. The string built here assumes the
        /// selections SetIsEnabled checked.
        /// </summary>
        private void DoOkCommand()
        {
            var dateSelectionString = GetDateSelectionString();
            // The generated code goes out as an AutocompleteSelect user action before the dialog
            // is closed.
            UserActionSender.SendUserAction(
                EventAggregator,
                new UserActionData
                {
                    UserAction = UserActionEnum.AutocompleteSelect,
                    Text = dateSelectionString
                });
            EventAggregator.GetEvent<CloseDialogEvent>().Publish(ShowDialogEnum.DateSelectionDialog);
        }

        /// <summary>
        /// This clears every dependent choice back to its "Select..." entry. NumberOf and Year are
        /// then reset to 1 and the current year before SetIsEnabled runs.
        /// </summary>
        private void Reset()
        {
            // IsYearVisible and IsNumberOfVisible are not touched here. The SetState calls
            // triggered below and by the selected-item setter recompute them.
            IsSelection2Visible = false;
            IsInYearVisible = false;
            IsSelectionNVisible = false;

            NumberOfMaximumValue = double.MaxValue;
            YearMaximumValue = DateTime.Now.Year;

            // Each of these assignments goes through its setter, so each one that changes a value
            // calls SetState. Selection 1 is already set at that point, so those calls see the new
            // first choice.
            SelectedSelection2Item = _dataSelection2Points[0];
            SelectedSelection3Item = _dataSelection3Points[0];
            SelectedSelection4Item = _dataSelection4Points[0];

            // The defaults are a count of 1 and the current year. A year above 1900 satisfies
            // SetIsEnabled straight away.
            Reset2();

            // OK is evaluated once more after every field has its default.
            SetIsEnabled();
        }

        private void Reset2()
        {
            // Because the setters return early on equal values, SetState only runs here when the
            // value actually changes.
            NumberOf = 1;
            Year = DateTime.Now.Year;
        }

        private void SetState()
        {
            // Every flag starts hidden on each pass. Switching, say, from Fiscal to Back then
            // hides the second list and the year, instead of leaving them shown from before.
            IsSelection2Visible = false;
            IsInYearVisible = false;
            IsYearVisible = false;
            IsSelectionNVisible = false;
            IsNumberOfVisible = false;

            NumberOfMaximumValue = double.MaxValue;
            YearMaximumValue = DateTime.Now.Year;

            // Fiscal and Calendar share the same path and differ only in the character appended.
            if (SelectedSelection1Item.DateSelectionItem == DateSelectionItemEnum.Fiscal || SelectedSelection1Item.DateSelectionItem == DateSelectionItemEnum.Calendar)
            {
                IsSelection2Visible = true;

                // The count is shown only for Quarter and Semi-annual Period. Its limit comes from
                // the chosen entry: Quarter gives 4, so NumberOf 5 keeps OK disabled.
                if (SelectedSelection2Item.DateSelectionItem == DateSelectionItemEnum.Quarter || SelectedSelection2Item.DateSelectionItem == DateSelectionItemEnum.SemiAnnualPeriod)
                {
                    IsInYearVisible = true;
                    IsNumberOfVisible = true;
                    NumberOfMaximumValue = SelectedSelection2Item.MaxValue;
                }

                // The year input appears for any real period choice, including Years, where it is
                // the only value used.
                if (SelectedSelection2Item.DateSelectionItem != DateSelectionItemEnum.None)
                {
                    IsYearVisible = true;
                }
            }
            else if (SelectedSelection1Item.DateSelectionItem == DateSelectionItemEnum.Back)
            {
                // The Back path shows the third and fourth lists and the count. The year stays
                // hidden.
                IsSelectionNVisible = true;
                IsNumberOfVisible = true;
                // Every entry in the fourth list carries double.MaxValue, so the count on the Back
                // path is never capped.
                NumberOfMaximumValue = SelectedSelection4Item.MaxValue;
            }

            // OK is recomputed after visibility and limits, because the limit check in
            // SetIsEnabled reads NumberOfMaximumValue.
            SetIsEnabled();
        }

        /// <summary>
        /// OK is enabled as follows. Back needs both suffix selections. Otherwise a year above 1900
        /// is needed: with Years that is enough, with another period a positive count within its
        /// maximum is needed too.
        /// </summary>
        private void SetIsEnabled()
        {
            // OK stays disabled while the first choice is still "Select...".
            var enabled = false;
            if (SelectedSelection1Item.DateSelectionItem != DateSelectionItemEnum.None)
            {
                if (SelectedSelection1Item.DateSelectionItem == DateSelectionItemEnum.Back)
                {
                    if (SelectedSelection3Item.DateSelectionItem != DateSelectionItemEnum.None && SelectedSelection4Item.DateSelectionItem != DateSelectionItemEnum.None)
                    {
                        enabled = true;
                    }
                }
                else if (Year > 1900 && SelectedSelection2Item.DateSelectionItem != DateSelectionItemEnum.Year)
                {
                    // This branch also catches a second choice still at "Select...". For example,
                    // Fiscal with nothing chosen and Year above 1900 lands here and stays
                    // disabled.
                    if (NumberOf > 0 && NumberOf <= NumberOfMaximumValue && SelectedSelection2Item.DateSelectionItem != DateSelectionItemEnum.None)
                    {
                        enabled = true;
                    }
                }
                else if (Year > 1900 && SelectedSelection2Item.DateSelectionItem == DateSelectionItemEnum.Year)
                {
                    // For Years the count is not checked at all, because the generated code leaves
                    // it out.
                    enabled = true;
                }
            }

            // The Back path never looks at NumberOf or Year. The other paths never look at
            // selections 3 and 4.
            IsOkEnabled = enabled;
        }

        private string GetDateSelectionString()
        {
            // The builder is filled by the chain of GetDateSelection methods. If the first choice
            // is "Select...", nothing is appended and the result is empty.
            var sb = new StringBuilder();

            GetDateSelection1String(sb);

            return sb.ToString();
        }

        private void GetDateSelection1String(StringBuilder b)
        {
            switch (SelectedSelection1Item.DateSelectionItem)
            {
                case DateSelectionItemEnum.Fiscal:
                case DateSelectionItemEnum.Calendar:

                    // The first choice's character ('F' or 'C') leads the code; the second choice
                    // then appends its part.
                    b.Append(SelectedSelection1Item.Char);

                    GetDateSelection2String(b);

                    break;
                case DateSelectionItemEnum.Back:

                    // The Back character comes right before the count; for example, Back with
                    // NumberOf 3 starts "-3".
                    b.AppendFormat(
                            "{0}{1:G0}",
                            SelectedSelection1Item.Char,
                            NumberOf);

                    // The third and fourth characters follow without a separator. Back, 3, Actual
                    // and Weeks gives "-3AW".
                    GetDateSelection3And4String(b);

                    break;
            }
        }

        private void GetDateSelection2String(StringBuilder b)
        {
            switch (SelectedSelection2Item.DateSelectionItem)
            {
                case DateSelectionItemEnum.Quarter:
                case DateSelectionItemEnum.SemiAnnualPeriod:

                    // The period character and number come first, then a space and the year. For
                    // example, Fiscal, Quarter, 2 and year Y gives "FQ2 Y".
                    b.AppendFormat(
                            "{0}{1:G0} {2:G0}",
                            SelectedSelection2Item.Char,
                            NumberOf,
                            Year);

                    break;
                case DateSelectionItemEnum.Year:

                    // Years writes only the character, a space and the year, so Calendar with year
                    // Y gives "CY Y". If the second choice is "Select...", nothing follows the
                    // first character.
                    b.AppendFormat(
                            "{0} {1:G0}",
                            SelectedSelection2Item.Char,
                            Year);

                    break;
            }
        }

        private void GetDateSelection3And4String(StringBuilder b)
        {
            // Both characters are appended with nothing between them. This assumes both lists have
            // a real choice, which SetIsEnabled requires on the Back path.
            b.AppendFormat("{0}{1}", SelectedSelection3Item.Char, SelectedSelection4Item.Char);
        }
        #endregion
    }
}
