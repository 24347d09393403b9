/*
 * Autocomplete contract. It reports the current matches and tracks which display is shown and
 * whether its subpanel is visible. It runs autocomplete actions for a user-action context and
 * returns the IAutocompleteActionOnSelect to use when an item is selected. It also sets its
 * properties in an AutocompleteContext and takes part in building a view-model context.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IAutocomplete
    {
        IEnumerable<object> GetCurrentMatches();

        void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext);

        AutocompleteDisplayEnum CurrentAutocompleteDisplay { get; set; }
        bool IsAutocompleteSubpanelVisible { get; set; }

        void DoAutocompleteActions(IUserActionContext context);

        IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action,
            IUserActionContext context);

        void GetViewModelContext(IFunctionBuilderViewModelContext context);
    }
}
