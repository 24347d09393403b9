/*
 * Entry view model that pairs a DateRelativeToEndDateDateEditorViewModel with the relative panel,
 * which stays visible, so TextResult is "ED" plus the relative suffix.
 */
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class DateRelativeToEndDateViewModel : BaseDateEntryControlViewModel
    {
        public DateRelativeToEndDateViewModel()
        {
            DateEntryControlTitle = "A Relative Date";
            DateEditorViewModel = new DateRelativeToEndDateDateEditorViewModel(this);
            DateEditorViewModel.SelectedDateChanged += DateEditorViewModelOnSelectedDateChanged;
        }

        /// <summary>
        /// After the base reset, IsAlwaysRelative forces relative mode, and the editor is reset
        /// again with no date so "ED" is reported again and combined with the suffix.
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
            context.AcSpecificHintText = "Select a relative to the EndDate in the panel below. ESCAPE to return to the list.";
        }
    }
}
