/*
 * Code-behind for the autocomplete list that passes mouse and keyboard actions on its ListView to
 * the AutocompleteListViewModel held in DataContext, and reacts to that view model's list-updated
 * notifications. On load it attaches a key-up handler, subscribes to those notifications while
 * remembering the view model's UniqueIdentifier, and shows or hides the column headers; unload
 * removes the handler and the subscription. A notification carrying the remembered identifier
 * re-lays the GridView columns in three timed steps, while one carrying any other identifier
 * unsubscribes. The four input handlers swallow every exception, including the one GetVm throws
 * when DataContext is not that view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.AC;

namespace Talrotro.FunctionBuilder.UI.View.AC {
    public partial class AutocompleteListView : IListUpdatedEventsSubscriber {
        /// <summary>
        /// Identifier of the view model this view subscribed to; Guid.Empty means no subscription
        /// is recorded, which keeps UnsubscribeToOnListUpdatedEvent from unsubscribing twice.
        /// </summary>
        private Guid _vmUniqueIdentifier;

        public AutocompleteListView() {
            InitializeComponent();

            Loaded   += OnLoaded;
            Unloaded += OnUnloaded; 
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs) {
            KeyUp -= OnKeyUp;
            UnsubscribeToOnListUpdatedEvent();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {
            KeyUp += OnKeyUp;
            SubscribeToOnListUpdatedEvent();
            ShowHideColumnHeaders();
        }

        private void SubscribeToOnListUpdatedEvent() {
            if (HasVm()) {
                _vmUniqueIdentifier = GetVm().UniqueIdentifier;
                GetVm().SubscribeToListUpdatedEvents(this);
            }
        }

        private void UnsubscribeToOnListUpdatedEvent() {
            if (HasVm() && _vmUniqueIdentifier != Guid.Empty) {
                GetVm().UnsubscribeToListUpdatedEvents(this);
                _vmUniqueIdentifier = Guid.Empty;
            }
        }

        void IListUpdatedEventsSubscriber.OnListUpdatedEvent(Guid uniqueIdentifier) {
            if (uniqueIdentifier == _vmUniqueIdentifier) {
                // Notifications may arrive on another thread, so CheckAccess decides between
                // running directly and marshalling synchronously through the list's dispatcher
                // with Invoke.
                if (ItemsListView.CheckAccess()) {
                    OnListUpdatedEvent(uniqueIdentifier);
                }
                else {
                    ItemsListView.Dispatcher.Invoke(new Action<Guid>(OnListUpdatedEvent),
                                                    System.Windows.Threading.DispatcherPriority.Normal,
                                                    uniqueIdentifier);
                }
            }
            else {
                // Any other identifier makes the view unsubscribe from the current DataContext's
                // view model, but only if it has one and a subscription is recorded.
                UnsubscribeToOnListUpdatedEvent();
            }
        }

        private void OnListUpdatedEvent(Guid uniqueIdentifier) {
            // Without a GridView nothing is resized and the headers are not refreshed.
            var gridView = ItemsListView.View as GridView;
            if (gridView != null) {
                foreach (var column in gridView.Columns) {
                    var actualWidth = column.ActualWidth;
                    // Collapsing every column to zero and later setting Auto (NaN) makes the
                    // columns size again to the current items; the 300 ms gaps give layout time to
                    // run between steps.
                    column.Width = 0.0d;
                }

                // One-shot timer: the tick stops itself, then starts the next step about 300 ms
                // later.
                new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 0, 0, 300), 
                                                              System.Windows.Threading.DispatcherPriority.Normal, (s, e) => {
                    ((System.Windows.Threading.DispatcherTimer)s).Stop();
                    SetColumnWidthsBackToAuto(gridView, uniqueIdentifier);
                }, System.Windows.Threading.Dispatcher.CurrentDispatcher).Start();

                // This runs at once, before either timed step has fired.
                ShowHideColumnHeaders();
            }
        }

        private void SetColumnWidthsBackToAuto(GridView gridView, Guid uniqueIdentifier) {
            foreach (var column in gridView.Columns) {
                column.Width = Double.NaN;
            }

            new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 0, 0, 300),
                                                          System.Windows.Threading.DispatcherPriority.Normal, (s, e) => {
                ((System.Windows.Threading.DispatcherTimer)s).Stop();
                SetColumnWidthOfLastColumn(gridView, uniqueIdentifier);
            }, System.Windows.Threading.Dispatcher.CurrentDispatcher).Start();
        }

        private void SetColumnWidthOfLastColumn(GridView gridView, Guid uniqueIdentifier) {
            // Sums every column but the last, which then takes the list width left over minus 30;
            // for example, a 500-wide list with other columns totalling 300 sets the last column
            // to 170, and if the remainder is zero or less the last column keeps its Auto width.
            var widthOfOtherColumns = gridView.Columns.Reverse().Skip(1).Sum(c => c.ActualWidth);
            var theRest = ItemsListView.ActualWidth - widthOfOtherColumns - 30.0d;
            if (theRest > 0) {
                gridView.Columns.Last().Width = theRest;
            }
        }

        /// <summary>
        /// Does nothing until a view model is present and a DockPanel is found under ItemsListView;
        /// the top-docked ScrollViewer inside that panel is collapsed when IsShowColumnHeaders is
        /// false and shown otherwise.
        /// </summary>
        private void ShowHideColumnHeaders() {
            DockPanel headerPanel;
            if (HasVm() && VisualTreeSearcher.TryGetFirstChildOfType(ItemsListView, out headerPanel)) {
                VisualTreeSearcher.VisitVisualTree(headerPanel, depObj => {
                    var scrollViewer = depObj as ScrollViewer;
                    if (scrollViewer != null && DockPanel.GetDock(scrollViewer) == Dock.Top) {
                        scrollViewer.Visibility = GetVm().IsShowColumnHeaders ? Visibility.Visible : Visibility.Collapsed;
                        return false;
                    }
                    return true;
                });
            }
        }

        private void ItemsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                // Double clicks that ScrollBarHelper reports as outside the scrolled content pick
                // no item.
                if (ScrollBarHelper.IsDoubleClickOutsideOfScrolledContent(sender, e)) {
                    return;
                }

                var senderListView = sender as ListView;
                if (senderListView != null && senderListView.SelectedItems.Count > 0 && GetVm() != null) {
                    var tvm = senderListView.SelectedItems[0] as KeyDescriptionTupleViewModel;
                    if (tvm != null) {
                        GetVm().DoSelect(tvm);

                        GetVm().AutocompleteSelect();
                    }
                }
            }
            catch (Exception) {
                // do nothing
            }
        }

        private void ItemsListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                var senderListView = sender as ListView;
                if (senderListView != null && e.AddedItems.Count > 0 && GetVm() != null) {
                    var tvm = e.AddedItems[0] as KeyDescriptionTupleViewModel;
                    // Only the first added item is used, and only while it is still among the
                    // list's items.
                    if (tvm != null && senderListView.Items.Contains(tvm)) {
                        if (senderListView.Items.Contains(tvm)) {
                            GetVm().DoSelect(tvm);

                            // UpdateLayout runs before ScrollIntoView so the scroll works against
                            // the list's current layout.
                            senderListView.UpdateLayout();
                            senderListView.ScrollIntoView(tvm);
                        }
                    }
                }
            }
            catch (Exception) {
                // do nothing
            }
        }

        private void ItemsListView_OnKeyDown(object sender, KeyEventArgs keyEventArgs) {
            try {
                if (GetVm() != null) {
                    var keyChordParts = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);
                    // Each key handled here is marked Handled before the view model call, which
                    // keeps it from being processed further along the route; keys not matched
                    // below are left unhandled.
                    if (Key.Return == keyEventArgs.Key) {
                        keyEventArgs.Handled = true;
                        GetVm().AutocompleteSaveAndExit();
                    }
                    // Tab for moving "down"
                    else if (Key.Tab == keyEventArgs.Key) {
                        if (keyChordParts.HasFlag(KeyChordPartEnum.Shift)) {
                            keyEventArgs.Handled = true;
                            GetVm().AutocompleteMoveBack();
                        }
                        else if (keyChordParts.HasFlag(KeyChordPartEnum.Ctrl)) {
                            // Ctrl with Tab is swallowed with no view model action.
                            keyEventArgs.Handled = true;
                        }
                        else if (keyChordParts.HasFlag(KeyChordPartEnum.None)) {
                            keyEventArgs.Handled = true;
                            GetVm().AutocompleteMoveOn();
                        }
                    }
                    else if (Key.OemPlus == keyEventArgs.Key || Key.OemMinus == keyEventArgs.Key) {
                        // Ctrl with plus or minus toggles the extended description of the selected
                        // match, if one is selected.
                        if (keyChordParts.HasFlag(KeyChordPartEnum.Ctrl)) {
                            keyEventArgs.Handled = true;
                            var vm = GetVm().SelectedMatch;
                            if (vm != null) {
                                vm.ToggleDoShowExtendedDescriptionCommand.Execute();
                            }
                        }
                    }
                }
            }
            catch (Exception) {
                // do nothing
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs keyEventArgs) {
            try {
                var keyChordParts = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);
                // Escape is caught on key-up of the whole view, a handler attached in OnLoaded and
                // removed in OnUnloaded.
                if (Key.Escape == keyEventArgs.Key && keyChordParts.HasFlag(KeyChordPartEnum.None) && GetVm() != null) {
                    keyEventArgs.Handled = true;
                    GetVm().AutocompleteEscape();
                }
            }
            catch (Exception) {
                // do nothing
            }
        }

        private bool HasVm() {
	        // HasVm is the non-throwing check used on load and unload paths, whereas GetVm throws
	        // ApplicationException when DataContext is anything else, including null.
	        return DataContext is ViewModel.AC.AutocompleteListViewModel;
        }

        private ViewModel.AC.AutocompleteListViewModel GetVm() {
            var vm = DataContext as ViewModel.AC.AutocompleteListViewModel;
            if (vm != null) {
                return vm;
            }
            throw new ApplicationException("Can't get View Model in AutocompleteListView");
        }
    }
}
