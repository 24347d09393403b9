/*
 * Sets up the "Type a Date" date entry panel. Editing goes through a TypeADateEditorViewModel
 * whose SelectedDateChanged event feeds the base class handler. While this panel is active, the
 * autocomplete list is hidden and the hint tells the user to type a date.
 */
using System;

#pragma warning disable 1591

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class TypeADateViewModel : BaseDateEntryControlViewModel
    {
        private string _valueFormatString;

        public TypeADateViewModel()
        {
            DateEntryControlTitle = "Type a Date";
            DateEditorViewModel = new TypeADateEditorViewModel(this);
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
                // Forwards each changed format to the typed-date editor; an equal value returns
                // earlier and is not sent again.
                DateEditorViewModel.ValueFormatString = ValueFormatString;
            }
        }

        public override void GetViewModelContext(Hintage.IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
            context.AcSpecificHintText = "Type a date in the panel below. ESCAPE to return to the list.";
        }
    }
}
