using System;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is the contract for all view models that need to filter the View.  This manages the GUI for the filter, as well as the filter logic.
    /// </summary>
    public interface IAutocompleteFilterUiViewModel
    {
        /// <summary>
        /// Raised when the filter changes so that the view can refresh its items.
        /// </summary>
        event EventHandler FilterChangedEvent;

        /// <summary>
        /// Sets all properties back to their original state.
        /// </summary>
        void Reset();

        /// <summary>
        /// Toggles the inside autocomplete action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="context">The context.</param>
        void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context);

        /// <summary>
        /// Gets or sets the filter predicate. This is used by the view to filter the items.
        /// The reason it does not implement the default implemenation bases on the Type of item is because they type is Object, so we do not know the real type.
        /// </summary>
        /// <value>
        /// The filter predicate.
        /// </value>
        Predicate<object> FilterPredicate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [Show Column Headers]
        /// Display the column names in the column positionings of the autocomplete and if the user selects that option, then return the key back to the calling program.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [Show Column Headers]; otherwise, <c>false</c>.
        /// </value>
        bool IsShowColumnHeaders { get; set; }
    }
}
