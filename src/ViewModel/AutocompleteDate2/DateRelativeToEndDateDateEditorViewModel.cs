/*
 * Date editor whose date part is the fixed text "ED". Each Reset runs the base reset and then
 * reports "ED" as the date part with OK enabled.
 */
using System;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class DateRelativeToEndDateDateEditorViewModel : BaseDateEditorViewModel
    {
        public DateRelativeToEndDateDateEditorViewModel(BaseDateEntryControlViewModel baseDateEntryControlViewModel) : base(baseDateEntryControlViewModel)
        {
        }

        public override void Reset(IUserActionContext context, DateTime? selectedDate)
        {
            base.Reset(context, selectedDate);

            OnSelectedDateChanged("ED", true);
        }
    }
}
