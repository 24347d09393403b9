/*
 * Computes a date a chosen number of days, weeks, months or years before the current moment and
 * passes it to the base editor's UpdateDateTimeString. Delta and DeltaType are the inputs. A
 * change to either one, a change to any TimeEditor property, or a call to Reset recomputes the
 * date from DateTime.Now, so the result moves with the clock. Reset sets the count to 1 and picks
 * the unit from the context.
 */
using System;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class DeltaDateEditorViewModel : BaseDateEditorViewModel
    {
        #region Private Members

        private double _delta;
        private DeltaDateTypeEnum _deltaType;

        #endregion //Private Members

        #region Public Constructors
        public DeltaDateEditorViewModel(BaseDateEntryControlViewModel baseDateEntryControlViewModel)
            : base(baseDateEntryControlViewModel)
        {
            // Any change on the time editor re-runs the computation, not just changes to Delta or
            // DeltaType.
            TimeEditor.PropertyChanged += TimeEditorOnPropertyChanged;
        }

        #endregion //Public Constructors

        #region Public Methods

        public override void Reset(IUserActionContext context, DateTime? selectedDate)
        {
            base.Reset(context, selectedDate);

            Delta = 1;

            var deltaTypeAdvance = DeltaDateTypeEnum.Months;
            // The unit comes from the first autocomplete action whose text is not blank. If that
            // text does not parse, TryParse sets the value to the enum's zero member rather than
            // keeping Months, so Months stands only when no such action exists.
            var deltaTypeAction = context.AutocompleteActions.FirstOrDefault(vma => !string.IsNullOrWhiteSpace(vma.Text));

            if (deltaTypeAction != null)
                Enum.TryParse(deltaTypeAction.Text, out deltaTypeAdvance);

            DeltaType = deltaTypeAdvance;

            // Called again because the setters above return early when the value is unchanged, and
            // would then skip recomputing.
            DateOrTimeTextUpdated();
        }
        #endregion //Public Methods

        #region Public Properties
        public DeltaDateTypeEnum DeltaType
        {
            get { return _deltaType; }
            set
            {
                if (_deltaType == value)
                    return;

                _deltaType = value;
                OnPropertyChanged("DeltaType");
                DateOrTimeTextUpdated();
            }
        }

        public double Delta
        {
            get { return _delta; }
            set
            {
                if (_delta == value)
                    return;

                _delta = value;
                OnPropertyChanged("Delta");
                DateOrTimeTextUpdated();
            }
        }

        #endregion //Public Properties

        #region Private Methods

        private void DateOrTimeTextUpdated()
        {
            var now = DateTime.Now;
            // The cast truncates toward zero before the negation, so a Delta of 2.7 gives -2 and
            // Weeks moves back 14 days. A Delta of 0.5 gives no offset at all.
            var inc = (int)Delta * -1;

            switch (DeltaType)
            {
                case DeltaDateTypeEnum.Days:
                    now = now.AddDays(inc);
                    break;
                case DeltaDateTypeEnum.Weeks:
                    now = now.AddDays(7 * inc);
                    break;
                case DeltaDateTypeEnum.Months:
                    now = now.AddMonths(inc);
                    break;
                case DeltaDateTypeEnum.Years:
                    now = now.AddYears(inc);
                    break;
                // Any other unit leaves the current moment unchanged.
                default:
                    break;
            }

            UpdateDateTimeString(now);
        }

        private void TimeEditorOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            DateOrTimeTextUpdated();
        }
        #endregion //Private Methods
    }
}
