/*
 * Builds the UserActionContext for one user action from the token hierarchy, the action data, the
 * autocomplete selection action, the autocomplete context and whether the host is closed.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Events;

namespace Talrotro.FunctionBuilder.UI.UserInput.Interfaces
{
    public interface IUserActionAnalyzer
    {
        UserActionContext CreateUserActionContext(IFbTokenHierarchy tokenHierarchy,
            UserActionData userActionData,
            IAutocompleteActionOnSelect acActionOnSelect,
            AutocompleteContext autocompleteContext,
            bool hostIsClosed);
    }
}
