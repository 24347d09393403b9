/*
 * Editor for a calendar or fiscal period. The user picks Calendar or Fiscal, then Quarter,
 * Semi-annual Period or Year, plus a period number and a year. Every change is turned into a text
 * such as "FQ3" followed by the year, which is reported through OnSelectedDateChanged. The
 * selection, number and year setters all call UpdateDate, which keeps the period number inside the
 * chosen unit's range before it builds the text. Reset picks Fiscal and Year and takes the year
 * from the given date.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class CalendarOrFiscalPeriodDateEditorViewModel : BaseDateEditorViewModel
    {
        /// <summary>
        /// Each item's Char becomes the first letter of the composed text.
        /// </summary>
        private static readonly DateSelectionPoint[] DataSelection1Points =
        {
            new DateSelectionPoint(DateSelectionItemEnum.Calendar, "Calendar", 'C'),
            new DateSelectionPoint(DateSelectionItemEnum.Fiscal, "Fiscal", 'F'),
        };

        /// <summary>
        /// The last argument is read back as MaxValue, the upper bound of the period number: 4 for
        /// quarters and 2 for half-years. For Year it is the current year, read once when the type
        /// is initialized, but no number is shown or clamped for Year.
        /// </summary>
        private static readonly DateSelectionPoint[] DataSelection2Points =
        {
            new DateSelectionPoint(DateSelectionItemEnum.Quarter, "Quarter", 'Q', 4d),
            new DateSelectionPoint(DateSelectionItemEnum.SemiAnnualPeriod, "Semi-annual Period", 'S', 2d),
            new DateSelectionPoint(DateSelectionItemEnum.Year, "Years", 'Y', DateTime.Now.Year),
        };

        private DateSelectionPoint _selection1SelectedItem;
        private DateSelectionPoint _selection2SelectedItem;
        private ObservableCollection<DateSelectionPoint> _selection1Items;
        private ObservableCollection<DateSelectionPoint> _selection2Items;
        /// <summary>
        /// Starts at 0, which is below the 1..max range, and is first clamped when a Quarter or
        /// Semi-annual item is in effect.
        /// </summary>
        private double _numberInYear;
        private double _numberInYearMaximumValue;
        private double _year;
        private bool _isNumberInYearVisible;


        public ObservableCollection<DateSelectionPoint> Selection1Items
        {
            get { return _selection1Items; }
            set
            {
                if (_selection1Items == value)
                    return;

                _selection1Items = value;
                OnPropertyChanged(nameof(Selection1Items));
            }
        }

        public ObservableCollection<DateSelectionPoint> Selection2Items
        {
            get { return _selection2Items; }
            set
            {
                if (_selection2Items == value)
                    return;

                _selection2Items = value;
                OnPropertyChanged(nameof(Selection2Items));
            }
        }

        public DateSelectionPoint Selection1SelectedItem
        {
            get { return _selection1SelectedItem; }
            set
            {
                if (_selection1SelectedItem == value)
                    return;

                _selection1SelectedItem = value;
                OnPropertyChanged(nameof(Selection1SelectedItem));
                UpdateDate();
            }
        }

        public DateSelectionPoint Selection2SelectedItem
        {
            get { return _selection2SelectedItem; }
            set
            {
                if (_selection2SelectedItem == value)
                    return;

                var old = _selection2SelectedItem;
                _selection2SelectedItem = value;
                OnPropertyChanged(nameof(Selection2SelectedItem));

                // Switching from one selected unit to another resets Year to the current year, but
                // the first assignment from null does not. Year's own setter then runs UpdateDate
                // once before the call below.
                if (_selection2SelectedItem != null && old != null && _selection2SelectedItem != old)
                {
                    Year = DateTime.Now.Year;
                }

                UpdateDate();
            }
        }

        public double NumberInYear
        {
            get { return _numberInYear; }
            set
            {
                if (_numberInYear == value)
                    return;

                _numberInYear = value;
                OnPropertyChanged(nameof(NumberInYear));
                UpdateDate();
            }
        }
        public double NumberInYearMaximumValue
        {
            get { return _numberInYearMaximumValue; }
            set
            {
                if (_numberInYearMaximumValue == value)
                    return;

                _numberInYearMaximumValue = value;
                OnPropertyChanged(nameof(NumberInYearMaximumValue));
            }
        }

        public double Year
        {
            get { return _year; }
            set
            {
                if (_year == value)
                    return;

                _year = value;
                OnPropertyChanged(nameof(Year));
                UpdateDate();
            }
        }

        public bool IsNumberInYearVisible
        {
            get { return _isNumberInYearVisible; }
            set
            {
                if (_isNumberInYearVisible == value)
                    return;

                _isNumberInYearVisible = value;
                OnPropertyChanged(nameof(IsNumberInYearVisible));
            }
        }

        /// <summary>
        /// The lists are new collections copied from the shared static arrays, so each instance has
        /// its own collection but shares the DateSelectionPoint objects.
        /// </summary>
        public CalendarOrFiscalPeriodDateEditorViewModel(BaseDateEntryControlViewModel baseDateEntryControlViewModel) : base(baseDateEntryControlViewModel)
        {
            Selection1Items = new ObservableCollection<DateSelectionPoint>(DataSelection1Points);
            Selection2Items = new ObservableCollection<DateSelectionPoint>(DataSelection2Points);
        }

        public override void Reset(IUserActionContext context, DateTime? selectedDate)
        {
            // The entry view model's base Reset passes DateTime.Now here, so the year becomes the
            // current one.
            base.Reset(context, selectedDate);

            // Selection1 is set first, and on the first Reset Selection2 is still null, so
            // UpdateDate does nothing until Selection2 is assigned.
            Selection1SelectedItem = Selection1Items.FirstOrDefault(p => p.DateSelectionItem == DateSelectionItemEnum.Fiscal);
            Selection2SelectedItem = Selection2Items.FirstOrDefault(p => p.DateSelectionItem == DateSelectionItemEnum.Year);

            // Assigned last, so it overrides any year reset done by Selection2's setter when the
            // unit changed; a null date falls back to the current year.
            Year = selectedDate.HasValue ? selectedDate.Value.Year : DateTime.Now.Year;
        }

        private void UpdateDate()
        {
            // Nothing is reported until both selections are set.
            if (Selection1SelectedItem != null && Selection2SelectedItem != null)
            {
                IsNumberInYearVisible = !(Selection2SelectedItem.DateSelectionItem == DateSelectionItemEnum.Year);
                NumberInYearMaximumValue = Selection2SelectedItem.MaxValue;
                // Clamps to 1..max. It writes the field directly, because the NumberInYear setter
                // would call UpdateDate again, and raises PropertyChanged by hand instead.
                // Example: moving from Quarter 3 to Semi-annual (max 2) gives 2, and a value of 0
                // becomes 1.
                if (IsNumberInYearVisible && (_numberInYear < 1d || _numberInYear > NumberInYearMaximumValue))
                {
                    _numberInYear = Math.Min(Math.Max(_numberInYear, 1d), NumberInYearMaximumValue);
                    OnPropertyChanged(nameof(NumberInYear));
                }
                // The text is the first selection's char, the second selection's char, the number
                // for non-Year units only, then a space and the year. Fiscal, Quarter, 3 gives
                // "FQ3" plus the year, and Fiscal, Year gives "FY" plus the year. The result is
                // always reported as OK-enabled.
                var value = string.Format("{0}{1}{2} {3:G0}", Selection1SelectedItem.Char, Selection2SelectedItem.Char,
                                          Selection2SelectedItem.DateSelectionItem != DateSelectionItemEnum.Year ? NumberInYear.ToString("G0") : string.Empty, Year);
                OnSelectedDateChanged(value, true);
            }
        }
    }
}
