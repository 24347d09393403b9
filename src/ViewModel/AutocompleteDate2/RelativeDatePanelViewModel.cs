/*
 * Drives a relative-date panel made of three parts: a first choice (Fiscal, Calendar or Actual), a
 * second choice of period unit, and a signed count. The first choice decides which unit list is
 * shown: Fiscal gets quarter, semi-annual and year units, and the others get the longer list that
 * starts with days. Each change to the first choice, to a non-null second choice, or to the count
 * raises RelativeDateChanged. That event carries no data, so listeners read the properties back.
 * Reset chooses the first entries and sets the count range, then assigns the count on the
 * dispatcher shortly afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Microsoft.Practices.Prism;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class RelativeDatePanelViewModel : BaseViewModel
    {
        #region Private Members

        private double _numberOf;

        private DateSelectionPoint _selection1SelectedItem;

        private DateSelectionPoint _selection2SelectedItem;

        private ObservableCollection<DateSelectionPoint> _selection1Items;
        private ObservableCollection<DateSelectionPoint> _selection2Items;

        /// <summary>
        /// Captured from the constructing thread and used by Reset's timer, so the delayed NumberOf
        /// assignment runs on that thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        private double _numberOfMaximumValue;

        private double _numberOfMinimumValue;

        private double _defaultValue;

        #endregion //Private Members

        #region Public Constructors

        public RelativeDatePanelViewModel()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;

            // The collections are copies of the static arrays, so the later Clear and AddRange
            // change only this instance's lists.
            Selection1Items = new ObservableCollection<DateSelectionPoint>(DataSelection1Points);
            Selection2Items = new ObservableCollection<DateSelectionPoint>(DataSelection2Points);

            // Reset assigns this value to NumberOf.
            DefaultValue = -1;
        }

        private static readonly DateSelectionPoint[] DataSelection1Points = new[]
        {
            new DateSelectionPoint(DateSelectionItemEnum.Fiscal, "Fiscal", 'F'),
            new DateSelectionPoint(DateSelectionItemEnum.Calendar, "Calendar", 'C'),
            new DateSelectionPoint(DateSelectionItemEnum.Back, "Actual", 'A')
        };

        /// <summary>
        /// The fourth argument of the year entry is read from the clock once, when the type is
        /// initialized, not once per instance.
        /// </summary>
        private static readonly DateSelectionPoint[] DataSelection2Points = new[]
        {
            new DateSelectionPoint(DateSelectionItemEnum.Quarter, "Quarter/s", 'Q', 4),
            new DateSelectionPoint(DateSelectionItemEnum.SemiAnnualPeriod, "Semi-annual Period/s", 'S', 2),
            new DateSelectionPoint(DateSelectionItemEnum.Year, "Years/s", 'Y', DateTime.Now.Year)
        };

        /// <summary>
        /// Only this list contains a Day entry, and SetSelection2Items uses that to tell which list
        /// is currently shown.
        /// </summary>
        private static readonly DateSelectionPoint[] DataSelection3Points = new[]
        {
            new DateSelectionPoint(DateSelectionItemEnum.Day, "Days/s", 'D', double.MaxValue),
            new DateSelectionPoint(DateSelectionItemEnum.Week, "Weeks/s", 'W', double.MaxValue),
            new DateSelectionPoint(DateSelectionItemEnum.Month, "Months/s", 'M', double.MaxValue),
            new DateSelectionPoint(DateSelectionItemEnum.Quarter, "Quarter/s", 'Q', double.MaxValue),
            new DateSelectionPoint(DateSelectionItemEnum.SemiAnnualPeriod, "Semi-annual Period/s", 'S', double.MaxValue),
            new DateSelectionPoint(DateSelectionItemEnum.Year, "Years/s", 'Y', double.MaxValue)
        };
        #endregion //Public Constructors

        #region Public Properties

        public event EventHandler RelativeDateChanged;

        public ObservableCollection<DateSelectionPoint> Selection1Items
        {
            get { return _selection1Items; }
            set
            {
                if (_selection1Items == value)
                    return;
                _selection1Items = value;
                OnPropertyChanged("Selection1Items");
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
                OnPropertyChanged("Selection2Items");
            }
        }

        public DateSelectionPoint Selection1SelectedItem
        {
            get
            { return _selection1SelectedItem; }

            set
            {
                // A new item rebuilds list two first, so the RelativeDateChanged raised afterwards
                // sees the updated second choice. The item must be non-null, because
                // SetSelection2Items reads its DateSelectionItem.
                if (_selection1SelectedItem == value)
                    return;

                _selection1SelectedItem = value;
                OnPropertyChanged("Selection1SelectedItem");

                SetSelection2Items();
                OnRelativeDateChanged();
            }
        }

        public DateSelectionPoint Selection2SelectedItem
        {
            get { return _selection2SelectedItem; }
            set
            {
                if (_selection2SelectedItem == value)
                    return;

                _selection2SelectedItem = value;
                OnPropertyChanged("Selection2SelectedItem");

                // A null second choice raises no event.
                if (_selection2SelectedItem != null)
                    OnRelativeDateChanged();
            }
        }

        public double NumberOf
        {
            get { return _numberOf; }
            set
            {
                if (_numberOf == value)
                    return;

                _numberOf = value;
                OnPropertyChanged("NumberOf");
                OnRelativeDateChanged();
            }
        }

        public double NumberOfMaximumValue
        {
            get { return _numberOfMaximumValue; }
            set
            {
                // The range is only stored and announced; NumberOf itself is not clamped to it.
                if (_numberOfMaximumValue == value)
                    return;

                _numberOfMaximumValue = value;
                OnPropertyChanged("NumberOfMaximumValue");
            }
        }

        public double NumberOfMinimumValue
        {
            get { return _numberOfMinimumValue; }
            set
            {
                if (_numberOfMinimumValue == value)
                    return;

                _numberOfMinimumValue = value;
                OnPropertyChanged("NumberOfMinimumValue");
            }
        }

        public double DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                if (_defaultValue == value)
                    return;

                _defaultValue = value;
                OnPropertyChanged("DefaultValue");
            }
        }
        #endregion //Public Properties

        #region Public Methods
        public void Reset()
        {
            // Fiscal is the first entry. If it is already selected, the setter returns early and
            // list two is not rebuilt.
            Selection1SelectedItem = Selection1Items.AsEnumerable().FirstOrDefault();

            // First throws if list two is empty. With Fiscal selected, SetSelection2 ends on Year
            // whatever kind is passed.
            var firstSelection2Point = Selection2Items.AsEnumerable().First();
            SetSelection2(firstSelection2Point.DateSelectionItem);

            NumberOfMaximumValue = 10000;
            NumberOfMinimumValue = -10000;

            // The handler stops its own timer, so NumberOf is set to DefaultValue once, about 100
            // ms later on the captured dispatcher rather than during Reset. An unchanged value
            // raises no event.
            new DispatcherTimer(
                TimeSpan.FromMilliseconds(100),
                DispatcherPriority.Normal,
                (s, e) =>
                {
                    NumberOf = DefaultValue;
                    ((DispatcherTimer)s).Stop();
                }, _dispatcher).Start();
        }
        #endregion //Public Methods

        #region Private Methods

        private void OnRelativeDateChanged()
        {
            if (RelativeDateChanged != null)
                RelativeDateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A Day entry in list two marks the long list. Fiscal swaps to the short list only when
        /// Day is present, the other choices swap to the long list only when Day is absent, and
        /// neither swaps while the second choice is null. Trace: from Fiscal with Year selected,
        /// picking Calendar loads the long list and keeps Year. Picking Actual next finds Day
        /// already present and changes nothing.
        /// </summary>
        private void SetSelection2Items()
        {
            //reset the selection2Items
            if (Selection1SelectedItem.DateSelectionItem == DateSelectionItemEnum.Fiscal)
            {
                if (!Selection2Items.Any(si => si.DateSelectionItem == DateSelectionItemEnum.Day) || Selection2SelectedItem == null)
                    return;

                SetSelection2Items(DataSelection2Points, Selection2SelectedItem.DateSelectionItem);
            }
            else
            {
                // Returns when Day is already present, the mirror of the Fiscal test above.
                if (!Selection2Items.All(si => si.DateSelectionItem != DateSelectionItemEnum.Day) || Selection2SelectedItem == null)
                    return;

                SetSelection2Items(DataSelection3Points, Selection2SelectedItem.DateSelectionItem);
            }
        }

        private void SetSelection2Items(IEnumerable<DateSelectionPoint> dateSelectionPoints, DateSelectionItemEnum currentlySelected)
        {
            Selection2Items.Clear();
            // The items are refilled into the existing collection, so bindings to Selection2Items
            // keep the same instance.
            Selection2Items.AddRange(dateSelectionPoints);

            SetSelection2(currentlySelected);
        }

        private void SetSelection2(DateSelectionItemEnum currentlySelected)
        {
            // The matching kind is used only in the default branch.
            var ds2Item = Selection2Items.FirstOrDefault(dsp => dsp.DateSelectionItem == currentlySelected);

            // Fiscal and Calendar always end on Year, ignoring currentlySelected. Actual keeps the
            // previous kind if the list has it, and otherwise takes the first entry. Trace: with
            // Actual and Quarter chosen, picking Fiscal loads the short list and chooses Year, not
            // Quarter.
            switch (Selection1SelectedItem.DateSelectionItem)
            {
                case DateSelectionItemEnum.Fiscal:
                case DateSelectionItemEnum.Calendar:
                    Selection2SelectedItem = Selection2Items.FirstOrDefault(s2i => s2i.DateSelectionItem == DateSelectionItemEnum.Year);
                    return;
                default:
                    Selection2SelectedItem = ds2Item ?? Selection2Items.AsEnumerable().FirstOrDefault();
                    return;
            }
        }
        #endregion //Private Methods

    }

}
