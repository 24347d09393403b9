/*
 * Keeps a full list of context menu items and a filtered subset that is shown, and tracks one
 * selected item among the shown ones. Each FilterMenuItems call rebuilds MenuItems from
 * AllMenuItems and then makes sure a shown item is selected. Select, MoveSelectionUp and
 * MoveSelectionDown move that selection, and the two moves wrap around the shown list.
 * ExecuteSelection runs the selected item, and AbortMenu calls whatever AbortAction delegate the
 * owner supplied. AllMenuItems must be filled before filtering, since filtering only copies from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.ViewModel.Menu;
using Microsoft.Practices.Prism;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class ContextMenuViewModel : BaseViewModel, IDisposable
    {
        #region Instance Vars

        private Action _abortAction;
        private ContextMenuItemViewModel _SelectedMenuItem;
        private ObservableCollection<ContextMenuItemViewModel> _menuItems;
        /// <summary>
        /// Master list that both FilterMenuItems overloads copy from; MenuItems only ever receives
        /// items taken from here.
        /// </summary>
        private List<ContextMenuItemViewModel> _allMenuItems;
        private bool _isDisposed;

        #endregion Instance Vars

        #region Props

        public Action AbortAction
        {
            get { return _abortAction; }
            set
            {
                if (_abortAction == value)
                    return;
                _abortAction = value;
                OnPropertyChanged();
            }
        }

        public ContextMenuItemViewModel SelectedMenuItem
        {
            get { return _SelectedMenuItem; }
            set
            {
                if (_SelectedMenuItem == value)
                    return;
                _SelectedMenuItem = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ContextMenuItemViewModel> MenuItems
        {
            get { return _menuItems; }
            set
            {
                if (_menuItems == value)
                    return;
                _menuItems = value;
                OnPropertyChanged();
            }
        }

        public List<ContextMenuItemViewModel> AllMenuItems
        {
            get { return _allMenuItems; }
            set
            {
                if (_allMenuItems == value)
                    return;
                _allMenuItems = value;
                OnPropertyChanged();
            }
        }

        #endregion Props

        #region Constructors

        public ContextMenuViewModel()
        {
            MenuItems = new ObservableCollection<ContextMenuItemViewModel>();
            AllMenuItems = new List<ContextMenuItemViewModel>();
        }

        #endregion Constructors

        #region methods

        /// <summary>
        /// A null actions argument shows every item. If a shown item is already flagged IsSelected,
        /// SelectedMenuItem is left as it was; otherwise the first shown item is selected.
        /// </summary>
        public void FilterMenuItems(IEnumerable<UserActionEnum> actions = null)
        {
            MenuItems.Clear();

            if (actions != null)
            {
                // Join keeps the order of actions rather than that of AllMenuItems, so with
                // actions B, A the B items come first. An action given twice adds its items twice.
                actions.Join(AllMenuItems, a => a, cmivm => cmivm.UserAction, (a, cmivm) => cmivm).ToList().ForEach(cmivm => MenuItems.Add(cmivm));
            }
            else
            {
                AllMenuItems.ForEach(cmivm => MenuItems.Add(cmivm));
            }

           
            if (MenuItems.Any())
            {
                if (!MenuItems.Any(cmivm =>cmivm.IsSelected))
                {
                    Select(MenuItems.First());
                }
            }
        }

        /// <summary>
        /// A null predicate shows every item. Unlike the other overload, this one always resets
        /// SelectedMenuItem to the first flagged shown item, or to null before the fallback below.
        /// </summary>
        public void FilterMenuItems(Predicate<ContextMenuItemViewModel> predicate)
        {
            MenuItems.Clear();
            MenuItems.AddRange(
                AllMenuItems.Where(mi => predicate == null || predicate(mi)));

            SelectedMenuItem = MenuItems.FirstOrDefault(cmivm => cmivm.IsSelected);
           
            // An empty result leaves SelectedMenuItem null and nothing selected.
            if (MenuItems.Any() && SelectedMenuItem == null)
            {
                Select(MenuItems.First());
            }
        }

        public void Select(ContextMenuItemViewModel item)
        {
            // Clears the flag on shown items and on hidden items in AllMenuItems. A null item
            // therefore clears every flag but leaves SelectedMenuItem as it was.
            MenuItems.Concat(AllMenuItems).ToList().ForEach(mi => mi.IsSelected = false);

            if (item == null)
                return;

            SelectedMenuItem = item;
            SelectedMenuItem.IsSelected = true;

        }

        public void MoveSelectionUp()
        {
            if (SelectedMenuItem != null)
            {
                // IndexOf gives -1 when the selected item has been filtered out of MenuItems, and
                // the move then does nothing.
                int index = MenuItems.IndexOf(SelectedMenuItem);
                if (index >= 0)
                {
                    // Wraps to the bottom: with 5 items, moving up from index 0 selects index 4.
                    int i = index > 0 ? index - 1 : MenuItems.Count - 1;
                    Select(MenuItems[i]);
                }
            }
            else
            {
                // On an empty menu FirstOrDefault yields null, so Select only clears the flags.
                Select(MenuItems.FirstOrDefault());
            }
        }

        public void MoveSelectionDown()
        {
            if (SelectedMenuItem != null)
            {
                int index = MenuItems.IndexOf(SelectedMenuItem);
                if (index >= 0)
                {
                    // Wraps to the top: with 5 items, moving down from index 4 selects index 0.
                    int i = index < MenuItems.Count - 1 ? index + 1 : 0;
                    Select(MenuItems[i]);
                }
            }
            else
            {
                Select(MenuItems.FirstOrDefault());
            }
        }

        public void ExecuteSelection()
        {
            if (SelectedMenuItem != null)
            {
                SelectedMenuItem.Execute();
            }
        }

        public void AbortMenu()
        {
            if (AbortAction != null)
            {
                AbortAction();
            }
        }

        #endregion methods

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set before any cleanup, so a second call returns at once. Only items in
        /// MenuItems at that moment are disposed.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (_isDisposed)
                return;

            _isDisposed = true;

            if (isDisposing)
            {
                AbortAction = null;
                SelectedMenuItem = null;
                MenuItems.ToList().ForEach(mi => mi.Dispose());
                MenuItems.Clear();
            }
        }

        #endregion Dispose
    }
}
