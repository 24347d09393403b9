/*
 * Sets up the "Back X Periods" date entry panel. The relative date panel is hidden, and editing
 * goes through a DeltaDateEditorViewModel whose SelectedDateChanged event feeds the base class
 * handler. While this panel is active, the autocomplete list is hidden.
 */
using System;

#pragma warning disable 1591

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class DeltaDateViewModel : BaseDateEntryControlViewModel
    {
        private string _valueFormatString;

        public DeltaDateViewModel()
        {
            IsRelativeDatePanelVisible = false;
            DateEntryControlTitle = "Back X Periods";
            DateEditorViewModel = new DeltaDateEditorViewModel(this);
            DateEditorViewModel.SelectedDateChanged += DateEditorViewModelOnSelectedDateChanged;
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
                // The editor built in the constructor receives each changed format; an unchanged
                // value returns earlier and is not sent again.
                DateEditorViewModel.ValueFormatString = ValueFormatString;
            }
        }

        public override void GetViewModelContext(Hintage.IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
            context.AcSpecificHintText = "Select a relative date in the panel below. ESCAPE to return to the list.";
        }
    }
}
