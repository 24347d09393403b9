/*
 * Tracks the current pick in an autocomplete list and lets it be stepped forward or back, wrapping
 * around at either end. Selection arrives by two paths. The SelectedItem setter handles outside
 * changes and raises DidSelect with false. DoSelect and MoveSelection go through PrivateSelect,
 * which raises DidSelect with true. Both paths store the value through SetSelection, and Items
 * must be assigned before MoveSelection is called, since it reads Items directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Tuples;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Controllers
{
    /// <summary>
    /// Controller for autocomplete selections.
    /// </summary>
    public class AutocompleteSelectionController<TItem, TKey> : BaseViewModel, IAutocompleteSelectionController<TItem, TKey>
        where TItem : class, IEquatable<TItem>, IComparable<TItem>, IKeyed<TKey>
        where TKey : class, IComparable<TKey>, IEquatable<TKey>
    {
        #region Fields

        private TItem _selectedItem;
        private IAsyncService<string, System.Collections.Generic.IEnumerable<KeyDescriptionTuple>> _itemService;
        private ObservableCollection<TItem> _items;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised when an autocomplete selection has taken place.
        /// </summary>
        public event EventHandler<DataEventArgs<Boolean>> DidSelect;

        #endregion

        #region Public Properties

        /// <summary>
        /// The currently selected item.
        /// </summary>
        public TItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // object.Equals treats two nulls as equal, so Reset on an empty selection raises
                // nothing.
                if (Equals(_selectedItem, value))
                {
                    return;
                }
                SetSelection(value);

                // False marks the change as coming from the setter rather than from DoSelect or
                // MoveSelection.
                OnDidSelect(false);

                OnPropertyChanged("SelectedItem");
            }
        }

        
        /// <summary>
        /// The service providing autocompletion information.
        /// </summary>
        public IAsyncService<string, System.Collections.Generic.IEnumerable<KeyDescriptionTuple>> ItemService
        {
            get
            {
                return _itemService;
            }
            set
            {
                if (_itemService == value)
                {
                    return;
                }
                _itemService = value;

                OnPropertyChanged("ItemService");
            }
        }

        /// <summary>
        /// The items which can be selected from the autocomplete list.
        /// </summary>
        public ObservableCollection<TItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (_items == value)
                {
                    return;
                }
                _items = value;

                OnPropertyChanged("Items");
            }
        }
        
        #endregion
        
        #region Public Methods

        /// <summary>
        /// Resets the selection back to null, thereby losing the user's work.
        /// </summary>
        public void Reset()
        {
            // Goes through the setter, so a non-null selection is cleared with DidSelect(false)
            // and a SelectedItem change notification.
            SelectedItem = default(TItem);
        }

        /// <summary>
        /// Completes the selection (no further changes at this point).
        /// </summary>
        /// <param name="kdt">
        /// The kdt to be completed.
        /// </param>
        public void DoSelect(TItem kdt)
        {
            PrivateSelect(kdt);
        }
        
        /// <summary>
        /// Step selection in one direction or the other, from current position.
        /// </summary>
        /// <param name="direction">
        /// Positive is the same as MoveSelectionNext, negative is MoveSelectionPrevious.
        /// </param>
        public void MoveSelection(int direction)
        {
            // Starts as null, so when no target is found, for example with a zero direction, an
            // existing selection is cleared; an empty selection stays empty and raises no
            // DidSelect.
            var moveSelection = default(TItem);
            if (_selectedItem != null)
            {
                // A selection that is not in Items gives -1, so a forward step lands on index 0
                // and a backward step wraps to the last item.
                var currentIndex = Items.IndexOf(_selectedItem);
                moveSelection = SeekItem(currentIndex, direction);
            }
            else if (Items.Count > 0)
            {
                // With nothing selected, a forward move starts at the first item and a backward
                // move at the last; a zero direction selects nothing.
                if (direction > 0)
                {
                    moveSelection = Items.FirstOrDefault();
                }
                else if (direction < 0)
                {
                    moveSelection = Items.LastOrDefault();
                }
            }
            PrivateSelect(moveSelection);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Raises the notification and DidSelect(true) only when SetSelection reports an actual
        /// change.
        /// </summary>
        private void PrivateSelect(TItem item = null)
        {
            if (SetSelection(item))
            {
                NotifyFor("SelectedItem");

                OnDidSelect(true);
            }
        }

        private bool SetSelection(TItem item = null)
        {
            // Reference comparison: because TItem is only constrained to class, != compiles to
            // reference equality.
            if (item != SelectedItem)
            {
                _selectedItem = item;
                return true;
            }
            return false;
        }

        private TItem SeekItem(int currentIndex, int direction)
        {
            // Only the sign of direction matters, so a direction of 5 still moves one place.
            var isDirectionPositive = 0;
            if (direction > 0)
            {
                isDirectionPositive = 1;
            }
            else if (direction < 0)
            {
                isDirectionPositive = -1;
            }
            var toIndex = currentIndex;
            // The loop body returns on its first pass, so it only guards for a non-zero direction
            // and a non-empty list. With three items, index 2 forward gives 3, which wraps to 0,
            // and index 0 backward gives -1, which wraps to 2.
            while (isDirectionPositive != 0 && Items.Any())
            {
                toIndex += isDirectionPositive;
                if (toIndex < 0)
                {
                    toIndex = Items.Count - 1;
                }
                else if (toIndex >= Items.Count)
                {
                    toIndex = 0;
                }
                return Items[toIndex];
            }
            return null;
        }

        private void OnDidSelect(bool isInternalEvent)
        {
            // Copying the handler to a local means an unsubscribe on another thread between the
            // null check and the call cannot cause a null invocation.
            var handler = DidSelect;
            if (handler != null)
            {
                handler(this, new DataEventArgs<Boolean>(isInternalEvent));
            }
        }

        #endregion
    }
}
