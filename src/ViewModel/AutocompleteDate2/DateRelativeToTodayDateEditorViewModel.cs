/*
 * Date editor with an empty date part: each Reset runs the base reset and then reports an empty
 * string with OK enabled, so only the relative suffix remains.
 */
using System;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class DateRelativeToTodayDateEditorViewModel : BaseDateEditorViewModel
    {
        public DateRelativeToTodayDateEditorViewModel(BaseDateEntryControlViewModel baseDateEntryControlViewModel) : base(baseDateEntryControlViewModel)
        {
        }

        public override void Reset(IUserActionContext context, DateTime? selectedDate)
        {
            base.Reset(context, selectedDate);

            OnSelectedDateChanged(string.Empty, true);
        }
    }
}
