using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Threading;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    public partial class AutocompleteListView : IListUpdatedEventsSubscriber
    {
        private Guid _vmUniqueIdentifier;

        /// <summary>
        /// Used to inhibit scroll events while we're fiddling with column widths. Each time the list is updated, we set the widths
        /// explicitly to 0 and then 'back-to-NaN' (auto width).
        /// </summary>
        private bool  _inhibitScrollEvents = true;

        /// <summary>
        /// Timed action run after the column widths have been adjusted.
        /// </summary>
        private TimedAction<object> _subscribeToScrollEventTimedAction;

        //  This is the right width for the right (third) column, when the scroll bar is present.
        private const int LastColumnMargin = 35;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutocompleteListView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += OnSizeChanged;
            // Runs a no-op after a 300 ms delay each time the last column is sized.
            _subscribeToScrollEventTimedAction = new TimedAction<object>
                             {
                                 Delay = new TimeSpan(0, 0, 0, 0, 300),
                                 ActionDispatcher = Dispatcher.CurrentDispatcher,
                                 Action = o => { }
                             };
        }

        /// <summary>
        /// Resizing the control changes the one-third minimum for the first column and the space
        /// left for the last, so the widths are recomputed.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ItemsListView.View is GridView gridView)
            {
                SetColumnWidthOfLastColumn(gridView, _vmUniqueIdentifier);
            }
        }

        /// <summary>
        /// Do an action when the user control is unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            KeyUp -= OnKeyUp;

            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Do an action when the user control is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            KeyUp += OnKeyUp;

            SubscribeToEvents();
        }

        /// <summary>
        /// Subscribe to the autocomplete view model events
        /// </summary>
        private void SubscribeToEvents()
        {
            // The view model identifier is captured and the view registers for list updates.
            // Events carrying any other identifier cause the view to unsubscribe.
            if (HasVm())
            {
                var vm = GetVm();
                _vmUniqueIdentifier = vm.UniqueIdentifier;
                vm.SubscribeToListUpdatedEvents(this);
            }
        }

        /// <summary>
        /// Unsubscribe
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            // The Guid.Empty check stops a second unload from unsubscribing twice.
            if (HasVm() && _vmUniqueIdentifier != Guid.Empty)
            {
                var vm = GetVm();
                vm.UnsubscribeToListUpdatedEvents(this);

                _vmUniqueIdentifier = Guid.Empty;
            }
        }

        /// <summary>
        /// When list updated events aren't flying, we need to listen to the scroll
        /// events to adjust the widths of the columns.
        /// </summary>
        private void SubscribeToScroll()
        {
            // This assumes the ListView template's first child holds the ScrollViewer as its first
            // child. Any other template makes the cast throw.
            var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(ItemsListView, 0), 0);
            if (scrollViewer != null && !_inhibitScrollEvents && HasVm())
            {
                scrollViewer.ScrollChanged += ScrollViewerOnScrollChanged;
            }
        }

        /// <summary>
        /// Unsubscribe to scroll events
        /// </summary>
        private void UnSubscribeToScroll()
        {
            var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(ItemsListView, 0), 0);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollChanged -= ScrollViewerOnScrollChanged;
                // Scroll events stay blocked until the next column sizing finishes and clears this
                // flag.
                _inhibitScrollEvents = true;
            }
        }

        /// <summary>
        /// Readjust the column widths when the list is scrolled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="scrollChangedEventArgs"></param>
        private void ScrollViewerOnScrollChanged(object sender, ScrollChangedEventArgs scrollChangedEventArgs)
        {
            if (!_inhibitScrollEvents)
            {
                // Each scroll reruns the full column resize for the current view model.
                ItemsListView.Dispatcher.Invoke(
                    new Action<Guid>(OnListUpdatedEvent), DispatcherPriority.Normal, _vmUniqueIdentifier);
            }

        }

        /// <summary>
        /// Update the list
        /// </summary>
        /// <param name="uniqueIdentifier"></param>
        void IListUpdatedEventsSubscriber.OnListUpdatedEvent(Guid uniqueIdentifier)
        {
            // An event for a different identifier means this view no longer matches its view
            // model, so it detaches instead of resizing.
            if (uniqueIdentifier == _vmUniqueIdentifier)
            {
                // List updates can arrive off the UI thread. Column widths must be changed on the
                // ListView's dispatcher.
                if (!ItemsListView.CheckAccess())
                {
                    ItemsListView.Dispatcher.Invoke(new Action<Guid>(OnListUpdatedEvent), DispatcherPriority.Normal, uniqueIdentifier);
                }
                else
                {
                    OnListUpdatedEvent(uniqueIdentifier);
                }
            }
            else
            {
                UnsubscribeFromEvents();
            }
        }

        /// <summary>
        /// Process a list updated event
        /// </summary>
        /// <param name="uniqueIdentifier"></param>
        private void OnListUpdatedEvent(Guid uniqueIdentifier)
        {
            // Resizing runs in three steps. First all widths are forced to 0. After 300 ms they go
            // back to auto (NaN), so WPF remeasures them against the current rows. After another
            // 300 ms the last column is stretched.
            if (ItemsListView.View is GridView gridView)
            {
                // Scroll events are detached first, because the width changes below would
                // otherwise cause scrolling that restarts this resize.
                UnSubscribeToScroll();
                var selectedItem = ItemsListView.SelectedItem;
                if (selectedItem != null)
                {
                    // The selected row is brought into view before remeasuring, so the auto widths
                    // take in the visible rows around it.
                    ItemsListView.ScrollIntoView(selectedItem);
                }

                foreach (var column in gridView.Columns)
                {
                    column.Width = 0;
                }

                // The timer stops itself on its first tick, so it acts as a single delayed call.
                var resetColumnWidthsTimer = new DispatcherTimer(new TimeSpan(0,0,0,0,300), DispatcherPriority.Normal, delegate(object s, EventArgs e)
                    {
                        ((DispatcherTimer)s).Stop();
                        SetColumnWidthsBackToAuto(gridView, uniqueIdentifier);
                    }, Dispatcher.CurrentDispatcher);
                resetColumnWidthsTimer.Start();
            }
        }

        /// <summary>
        /// Remove the hard coded column widths from each column and set it back to auto
        /// </summary>
        /// <param name="gridView"></param>
        /// <param name="uniqueIdentifier"></param>
        private void SetColumnWidthsBackToAuto(GridView gridView, Guid uniqueIdentifier)
        {
            foreach (var column in gridView.Columns)
            {
                // Setting NaN only marks the columns as auto. The real widths are known after
                // layout, which is why the last column waits for a further timer.
                column.Width = double.NaN;
            }

            var resetColumnWidthTimer = new DispatcherTimer(new TimeSpan(0,0,0,0,300), DispatcherPriority.Normal, delegate(object s, EventArgs e)
                                                                                                {
                                                                                                    ((DispatcherTimer)s).Stop();
                                                                                                    SetColumnWidthOfLastColumn(gridView, uniqueIdentifier);
                                                                                                }, Dispatcher.CurrentDispatcher);
            resetColumnWidthTimer.Start();
        }

        /// <summary>
        /// Because the minimum listview column widths can be smaller than this (autocompleteinput) TextBox, we need to dynamically readjust
        /// the column widths to mimic what grid length auto would accomplish if an adorner could poke through the beginning of
        /// the textbox.
        /// </summary>
        private void SetColumnWidthOfLastColumn(GridView gridView, Guid uniqueIdentifier)
        {
            // This assumes exactly the three columns from the XAML. First is the left column, Last
            // is the one that stretches, and the ones in between keep their auto widths.
            var autoWidthOfFirstColumn = gridView.Columns.First().ActualWidth;

            // The first column gets at least a third of the control width. For example, a 600-wide
            // control gives a minimum of 200, so an auto width of 120 is raised to 200.
            var minWidthOfFirstColumn = ActualWidth / 3;

            bool setFirstColumnWidth = false;
            if (autoWidthOfFirstColumn < minWidthOfFirstColumn)
            {
                setFirstColumnWidth = true;
                autoWidthOfFirstColumn = minWidthOfFirstColumn;
            }

            // Sums every column except the last. For example, a 200 first column plus a 150 middle
            // column gives 350.
            var width = gridView.Columns.Skip(1).Reverse().Skip(1).Sum(c => c.ActualWidth) + autoWidthOfFirstColumn;

            if (setFirstColumnWidth)
            {
                gridView.Columns.First().Width = autoWidthOfFirstColumn;
            }

            // Continuing the example: a list 600 wide gives 600 - 350 - 35 = 215 for the last
            // column. The 35 leaves room for the vertical scroll bar.
            var remainingWidth = ItemsListView.ActualWidth - width - LastColumnMargin;

            // When nothing is left over, the last column keeps its auto width instead of taking a
            // zero or negative value.
            if (remainingWidth > 0)
            {
                gridView.Columns.Last().Width = remainingWidth;
            }


            _subscribeToScrollEventTimedAction.DoTimedAction(null);
            // Sizing is done, so scroll events may trigger a resize again.
            _inhibitScrollEvents = false;

        }

        /// <summary>
        /// Process the mouse double click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click on the scroll bar must not count as choosing an item.
                if (ScrollBarHelper.IsDoubleClickOutsideOfScrolledContent(sender, e))
                {
                    return;
                }

                if (sender is ListView lv && lv.SelectedItems.Count > 0)
                {
                    if (GetVm() != null)
                    {
                        var selectedName = lv.SelectedItems[0] as KeyDescriptionTupleViewModel;

                        if (selectedName != null)
                        {
                            // The view model's selection is updated before the action is
                            // broadcast, so listeners see the chosen item.
                            GetVm().DoSelect(selectedName);
                            var uad = new UserActionData
                            {
                                UserAction = UserActionEnum.AutocompleteSelect,
                                OriginatingToken = null
                            };

                            UserActionSender.SendUserAction(GetVm().EventAggregator, uad);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Event fired when the selection changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemsListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var lv = sender as ListView;
                if (lv != null)
                {
                    if (e.AddedItems.Count > 0)
                    {
                        var selectedKeyDescriptionTuple = e.AddedItems[0] as KeyDescriptionTupleViewModel;

                        // Rows can be removed while the list is updating. Only an item still in
                        // the list is scrolled to.
                        if (selectedKeyDescriptionTuple != null
                            && lv.Items.Contains(selectedKeyDescriptionTuple))
                        {
                            if (lv.Items.Contains(selectedKeyDescriptionTuple))
                            {
                                // Layout is brought up to date first so ScrollIntoView works with
                                // current row positions.
                                lv.UpdateLayout();
                                lv.ScrollIntoView(selectedKeyDescriptionTuple);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// On some keydowns, handle it explicitly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="keyEventArgs"></param>
        private void ItemsListView_OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            try
            {
                if (GetVm() != null)
                {
                    var keysFlags = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);

                    // Ctrl+Tab must be tested before plain Tab, because both branches match
                    // Key.Tab.
                    if (keyEventArgs.Key == Key.Tab && keysFlags.HasFlag(KeyChordPartEnum.Ctrl))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                                                        new UserActionData
                                                        {
                                                            UserAction = UserActionEnum.CtrlTab
                                                        });
                    }
                    else if (keyEventArgs.Key == Key.Tab && keysFlags.HasFlag(KeyChordPartEnum.None))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                                                        new UserActionData
                                                            {
                                                                UserAction = UserActionEnum.Tab
                                                            });
                    }
                    else if ((keyEventArgs.Key == Key.OemPlus || keyEventArgs.Key == Key.OemMinus) &&
                             keysFlags.HasFlag(KeyChordPartEnum.Ctrl))
                    {
                        // Ctrl+plus and Ctrl+minus toggle the extended description of the current
                        // match. With no match the key is still swallowed.
                        keyEventArgs.Handled = true;
                        var match = GetVm().SelectedMatch;

                        if (match != null)
                        {
                            match.ToggleDoShowExtendedDescriptionCommand.Execute();
                        }

                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Event handled when a key is raised.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="keyEventArgs"></param>
        private void OnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            try
            {
                var keysFlags = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);
                // The key is only consumed when a view model is present. Otherwise Escape keeps
                // bubbling.
                if (keyEventArgs.Key == Key.Escape && keysFlags.HasFlag(KeyChordPartEnum.None) && GetVm() != null)
                {
                    keyEventArgs.Handled = true;
                    UserActionSender.SendUserAction(GetVm().EventAggregator,
                                                    new UserActionData
                                                        {
                                                            UserAction = UserActionEnum.Escape
                                                        });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A check that does not throw, used where GetVm's exception would not be caught.
        /// </summary>
        private bool HasVm()
        {
            return DataContext is AutocompleteListViewModel;
        }

        /// <summary>
        /// Throws when DataContext is not the expected view model. Callers depend on their
        /// try/catch to absorb this.
        /// </summary>
        private AutocompleteListViewModel GetVm()
        {
            if (DataContext is AutocompleteListViewModel viewModel)
            {
                return viewModel;
            }

            throw new ApplicationException("Can't get View Model in AutocompleteListView");
        }
    }
}
