/*
 * Entry view model for picking a calendar or fiscal period. It connects a
 * CalendarOrFiscalPeriodDateEditorViewModel to the base date handler and hides the relative panel,
 * and because IsRelative is never set, TextResult is only the period text.
 */
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.UI.Hintage;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class CalendarOrFiscalPeriodViewModel : BaseDateEntryControlViewModel
    {
        public CalendarOrFiscalPeriodViewModel()
        {
            DateEntryControlTitle = "Calendar or Fiscal Period";
            DateEditorViewModel = new CalendarOrFiscalPeriodDateEditorViewModel(this);
            DateEditorViewModel.SelectedDateChanged += DateEditorViewModelOnSelectedDateChanged;
            IsRelativeDatePanelVisible = false;
        }

        /// <summary>
        /// Sets the two list flags itself and adds a hint text specific to this panel.
        /// </summary>
        public override void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
            context.AcSpecificHintText = "Select a Calendar or Fiscal period in the panel below.";
        }
    }
}
