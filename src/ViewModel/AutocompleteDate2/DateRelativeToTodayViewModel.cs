/*
 * Entry view model that pairs a DateRelativeToTodayDateEditorViewModel with the visible relative
 * panel, so TextResult is only the relative suffix, for example "+2ab".
 */
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class DateRelativeToTodayViewModel : BaseDateEntryControlViewModel
    {
        public DateRelativeToTodayViewModel()
        {
            DateEntryControlTitle = "A Date Relative to Today";
            DateEditorViewModel = new DateRelativeToTodayDateEditorViewModel(this);
            DateEditorViewModel.SelectedDateChanged += DateEditorViewModelOnSelectedDateChanged;
        }

        /// <summary>
        /// After the base reset, IsAlwaysRelative forces relative mode and the editor is reset
        /// again with no date, which reports the empty date part again.
        /// </summary>
        public override void Reset(IUserActionContext context)
        {
            base.Reset(context);

            IsAlwaysRelative = true;
            DateEditorViewModel.Reset(context, null);
        }

        public override void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
            context.AcSpecificHintText = "Select a date relative to Today in the panel below. ESCAPE to return to the list.";
        }
    }
}
