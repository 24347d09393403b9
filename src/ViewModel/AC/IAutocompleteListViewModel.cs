/*
 * Exposes observable matches, the selected match, and a way to move the selection by an increment.
 */
using System.Collections.ObjectModel;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AC
{
    public interface IAutocompleteListViewModel
    {
        KeyDescriptionTupleViewModel SelectedMatch { get; set; }

        ObservableCollection<object> Matches { get; set; }

        void MoveSelection(int increment);
    }
}
