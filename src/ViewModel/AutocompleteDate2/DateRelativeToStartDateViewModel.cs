/*
 * Entry view model that pairs a DateRelativeToStartDateDateEditorViewModel with the visible
 * relative panel, so TextResult is "SD" followed by the relative suffix.
 */
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class DateRelativeToStartDateViewModel : BaseDateEntryControlViewModel
    {
        public DateRelativeToStartDateViewModel()
        {
            DateEntryControlTitle = "A Relative Date";
            DateEditorViewModel = new DateRelativeToStartDateDateEditorViewModel(this);
            DateEditorViewModel.SelectedDateChanged += DateEditorViewModelOnSelectedDateChanged;
        }

        /// <summary>
        /// The base reset runs first; then IsAlwaysRelative forces relative mode and the editor
        /// reports "SD" again.
        /// </summary>
        public override void Reset(IUserActionContext context)
        {
            base.Reset(context);

            IsAlwaysRelative = true;
            DateEditorViewModel.Reset(context, null);
            // Set after the base Reset has already reset the relative panel, so that reset does
            // not overwrite it.
            RelativeDateViewModel.DefaultValue = 1d;
        }

        public override void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
            context.AcSpecificHintText = "Select a date relative to the StartDate in the panel below. ESCAPE to return to the list.";
        }
    }
}
