/*
 * Event arguments holding a date string and a flag for enabling OK.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class SelectedDateChangedArgs : EventArgs
    {
        public string DateString { get; set; }
        public bool IsOkEnabled { get; set; }
    }
}
