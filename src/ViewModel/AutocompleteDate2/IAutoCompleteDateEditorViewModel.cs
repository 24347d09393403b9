/*
 * Contract for a date editor that links to a parent autocomplete view model and repeats that view
 * model's Reset, MoveSelection and GetActionOnSelect signatures, so both can be driven with the
 * same user action context.
 */
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public interface IAutoCompleteDateEditorViewModel
    {
        void Reset(IUserActionContext context);

        void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context);

        IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context);

        IAutocompleteViewModel ParentViewModel { get; set; }

        IParameterMetadata ParameterMetadata { get; set; }

        /// <summary>
        /// Metadata is passed in here as an argument and is also held in the ParameterMetadata
        /// property.
        /// </summary>
        void Update(IParameterMetadata parameterMetadata, IUserActionContext context);
    }
}
