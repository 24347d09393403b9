/*
 * Declares five parameterless autocomplete callbacks: select, move on, move back, escape, and save
 * and exit.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.AC
{
    public interface IAutocompleteDelegate
    {
        void AutocompleteSelect();

        void AutocompleteMoveOn();

        void AutocompleteMoveBack();

        void AutocompleteEscape();

        void AutocompleteSaveAndExit();
    }
}
