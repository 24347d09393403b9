/*
 * Sets up the "Pick from Calendar" date entry panel. Editing goes through a
 * PickFromCalendarDateEditorViewModel whose SelectedDateChanged event feeds the base class
 * handler, and the relative date panel is hidden. While this panel is active, the autocomplete
 * list is hidden and no list item is marked as selected.
 */
using System;

#pragma warning disable 1591

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class PickFromCalendarViewModel : BaseDateEntryControlViewModel
    {
        private string _valueFormatString;

        public PickFromCalendarViewModel()
        {
            DateEntryControlTitle = "Pick from Calendar";
            DateEditorViewModel = new PickFromCalendarDateEditorViewModel(this);
            DateEditorViewModel.SelectedDateChanged += DateEditorViewModelOnSelectedDateChanged;
            IsRelativeDatePanelVisible = false;
        }

        public override string ValueFormatString
        {
            get { return _valueFormatString; }
            set
            {
                if (string.Equals(_valueFormatString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _valueFormatString = value;
                OnPropertyChanged("ValueFormatString");
                // Forwards each changed format to the calendar editor; an ordinally equal value
                // returns earlier and is not sent again.
                DateEditorViewModel.ValueFormatString = ValueFormatString;
            }
        }

        public override void GetViewModelContext(Hintage.IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
            context.AcSpecificHintText = "Select a date in the Calendar panel below. ESCAPE to return to the list.";
        }
    }
}
