/*
 * Autocomplete view model contract in which most operations take an AutocompleteViewModelAction or
 * action enum together with the shared IUserActionContext, so one context object carries state
 * across reset, update, selection moves, toggles and select handling, while display state goes out
 * through SetPropertiesInAutocompleteContext.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    // for handling based on specific type
    public interface IAutocompleteViewModel
    {
        /// <summary>
        /// Takes the AutocompleteContext to fill; IUserActionContext carries one that is updated
        /// after processing completes.
        /// </summary>
        void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext);
        string ValueFormatString { get; set; }
        void Reset(IUserActionContext context);
        void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context);
        /// <summary>
        /// Returns the select behaviour as an object, the same type as the
        /// AutocompleteActionOnSelect property on IUserActionContext.
        /// </summary>
        IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context);
        IEnumerable<object> GetCurrentMatches();
        void Update(AutocompleteViewModelAction action, IUserActionContext context);

        void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context);

        void ToggleShowMore(AutocompleteViewModelAction action, IUserActionContext context);

        void ToggleLiteralValueEditor(AutocompleteViewModelAction action, IUserActionContext context);

        void ShowExtendedDescription(AutocompleteViewModelAction action, IUserActionContext context);

        void GetViewModelContext(IFunctionBuilderViewModelContext context);

        bool IsAutocompleteVisible { get; set; }

        IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel { get; set; }
    }
}
