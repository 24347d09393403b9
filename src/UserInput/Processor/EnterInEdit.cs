using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    /// <summary>
    /// Enter with suggestions shown is replayed as Tab, so the current suggestion is accepted;
    /// without suggestions it does nothing here.
    /// </summary>
    public class EnterInEdit : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("EnterInEdit");
            
            // When in edit mode, if Enter is pressed when Autocomplete is active we re-run last action
            // but force a complete selection, which is equivalent to Tab
            if (context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcInactive)
                ReinitializeContextForAction(UserActionEnum.Tab, context);
        }
    }
}
