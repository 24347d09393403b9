/*
 * Redirects an Ok or Enter action by placing a clone of the action data with a new UserAction in
 * SwitchActionTo, which UserActionManager's loop then runs. The checks are ordered: a disabled
 * save turns the action into DoNothing, a field list showing its subpanel turns it into Tab, and
 * nine specific autocomplete displays turn it into AutocompleteSelect. Any other state leaves the
 * action as it is.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.Events;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ConditionalSwitchFromActionOk : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ConditionalSwitchFromActionOk");
            // Every other action passes through untouched.
            if (context.UserActionData.UserAction != UserActionEnum.Ok && context.UserActionData.UserAction != UserActionEnum.Enter)
            {
                return;
            }
            // This check comes first, so with save disabled nothing else is considered, even while
            // an autocomplete panel is open.
            if (!context.IsSaveEnabled)
            {
                context.SwitchActionTo = (UserActionData)context.UserActionData.Clone();
                context.SwitchActionTo.UserAction = UserActionEnum.DoNothing;
                return;
            } 
            if (context.AutocompleteContext.CurrentAutocompleteDisplay == AutocompleteDisplayEnum.AcFieldList && context.AutocompleteContext.IsShowingSubpanel)
            {
                context.SwitchActionTo = (UserActionData)context.UserActionData.Clone();
                context.SwitchActionTo.UserAction = UserActionEnum.Tab;
                return;
            }

			// Displays not listed fall out of the switch with no redirect.
			switch(context.AutocompleteContext.CurrentAutocompleteDisplay) {
				case AutocompleteDisplayEnum.AcCurrencyRate:
				case AutocompleteDisplayEnum.AcDateRange:
				case AutocompleteDisplayEnum.AcDateRangeList:
				case AutocompleteDisplayEnum.AcNybfeEntitiesList:
				case AutocompleteDisplayEnum.AcNybfeFieldList:
				case AutocompleteDisplayEnum.AcNybfeFieldListFilter:
				case AutocompleteDisplayEnum.AcNybfeFundamentalsList:
				case AutocompleteDisplayEnum.AcNybfeFundamentalsNumList:
				case AutocompleteDisplayEnum.AcBqrWindowEditor:
					context.SwitchActionTo = (UserActionData)context.UserActionData.Clone();
					context.SwitchActionTo.UserAction = UserActionEnum.AutocompleteSelect;
					return;
			}
		}
    }
}
