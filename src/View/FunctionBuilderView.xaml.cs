/*
 * Runs the main function-builder surface. On each load it registers the drag handle with the view
 * model's host and may force software rendering. It subscribes to event-aggregator events for
 * closing, the startup splash and the parameter and token context menus, binds IsAdornerVisible
 * and publishes UiIsLoadedEvent. Each subscription stores an unsubscribe action in
 * _subscriptionReleases, drained before resubscribing and on unload. Context menus are placed by
 * writing MainGrid adorner offsets after PushIntoView clamps them; the splash is a single
 * FrameworkElementAdorner over MainGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ApiV3DataAdaptor.Metering;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.ApiSettings;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.Behaviors;
using Talrotro.FunctionBuilder.UI.Behaviors.Adorner;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.View.Adorners;
using Talrotro.FunctionBuilder.UI.View.Splashes;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Menu;
using Talrotro.FunctionBuilder.UI.ViewModel.Splashes;
using Unity;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for FunctionBuilderView.xaml
    /// </summary>
    public partial class FunctionBuilderView : UserControl
    {
        #region Fields
        /// <summary>
        /// Set by FunctionBuilderContainerView from its IHost; the drag-handle cursor logic reads
        /// the view model's WindowHandling instead of this property.
        /// </summary>
        public static readonly DependencyProperty WindowHandlingEnumProperty =
            DependencyProperty.Register("WindowHandling",
            typeof(WindowHandlingEnum),
            typeof(FunctionBuilderView),
            new PropertyMetadata(WindowHandlingEnum.JoinVirtualScreen));

        /// <summary>
        /// Bound to the view model's IsAdornerVisible during Loaded, so it follows the view model's
        /// value; false until then.
        /// </summary>
        public static readonly DependencyProperty IsAdornerVisibleProperty =
            DependencyProperty.Register("IsAdornerVisible",
            typeof(bool),
            typeof(FunctionBuilderView),
            new PropertyMetadata(false, (s,e) =>
            {
                if (s is FunctionBuilderView view)
                {
                    var v = (bool)e.NewValue;
                }
            }));

        /// <summary>
        /// Pixel gap used both to offset a context menu from its anchor and as the distance
        /// PushIntoView keeps from this control's right and bottom edges.
        /// </summary>
        private const int ContextMenuMargin = 7;

        /// <summary>
        /// _origCursor holds the drag handle's cursor while the pointer is over it so the leave
        /// handler can restore it; _frameworkElementAdorner is the current splash adorner or null.
        /// </summary>
        private Cursor _origCursor;
        private FrameworkElementAdorner _frameworkElementAdorner;

        // the token that came into focus when parameters menu was requested
        private FbParameterTokenViewModel _contextMenuOriginatingToken;

        // Undoes the event subscriptions made on load
        private readonly List<Action> _subscriptionReleases = new List<Action>();

        #endregion

        #region Constructors

        public FunctionBuilderView()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                // A new Guid is generated on every Loaded, so each load sends its own OPEN
                // metering event.
                ToolMetering.SendBevoEvent("function-builder-v2", Guid.NewGuid(), true, "OPEN", "");
                var vm = GetVm();
                if (vm != null)
                {
                    vm.Host.SetDragHandle(DragHandle);

                    if (ApiRegistrySettings.IsEnabledForSoftwareRendering())
                    {
                        // NOTE: Found 'out of the blue' rendering issue (menu stack, dropdown box opening down instead of up, lost mouse).
                        // PriroRa reinstall fixed the problem, but forcing software rendering seems to help too.
                        // Researched performance degradation - app-wide-software-only has lowest impact.
                        RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                        // Logged at warning level so the render mode switch is visible in the log.
                        var logger = vm.Logger;
                        logger.GetCurrentClassLogger().Warn("---------- RENDERING IN SoftwareOnly MODE ----------");
                    }

                }

                Cursor = Cursors.Arrow;

                // Removing any leftover splash and releasing earlier handlers first makes Loaded
                // repeatable; WPF can raise it again when the control re-enters the visual tree,
                // and without this each reload would stack another set of subscriptions.
                DestroySplash();
                ReleaseSubscriptions();

                // Everything below needs the view model's event aggregator; with no
                // FunctionBuilderViewModel nothing is subscribed, bound or published.
                if (GetVm() != null)
                {
                    var closingEvent = GetVm().EventAggregator.GetEvent<FunctionBuilderClosingEvent>();
                    // Any FunctionBuilderClosingEvent removes the splash, whatever its payload.
                    var closingToken = closingEvent.Subscribe(o =>
                    {
                        DestroySplash();
                    });
                    // Each subscription is paired with a closure that unsubscribes its token, so
                    // ReleaseSubscriptions can undo it later.
                    _subscriptionReleases.Add(() => closingEvent.Unsubscribe(closingToken));

                    var splashEvent = GetVm().EventAggregator.GetEvent<EnumeratedSplashEvent>();
                    // Only Startup splash events are handled: DoShow true builds a fresh splash,
                    // false removes it, and other splash kinds are ignored.
                    var splashToken = splashEvent.Subscribe(esed =>
                    {
                        if (esed.Splash == SplashEnum.Startup)
                        {
                            if (esed.DoShow)
                            {
                                ShowSplash();
                            }
                            else
                            {
                                DestroySplash();
                            }
                        }
                    });
                    _subscriptionReleases.Add(() => splashEvent.Unsubscribe(splashToken));

                    // Receives request to show the Parameter context menu from any adorned parameter view
                    var paramMenuEvent = GetVm().EventAggregator.GetEvent<ShowParameterContextMenuEvent>();
                    var paramMenuToken = paramMenuEvent.Subscribe(ptv =>
                    {
                        // remember which parameter token called for the menu
                        _contextMenuOriginatingToken = ptv.DataContext as FbParameterTokenViewModel;

                        // With exactly one menu item the menu is skipped and that item's action
                        // runs at once; with zero or several items the menu is positioned and
                        // shown.
                        if (GetVm().ParameterContextMenu.MenuItems.Count == 1)
                        {
                            // there is only one item. avoid the menu and invoke it.
                            var mi = GetVm().ParameterContextMenu.MenuItems.First();
                            mi.ExecuteAction();
                        }
                        else
                        {
                            // The position is computed from ParameterContextMenu's current
                            // ActualWidth and ActualHeight, measured before its DataContext is
                            // switched below.
                            this.PositionParameterContextMenu(ptv);
                            var ctxMenuVm = GetVm().ParameterContextMenu;

                            ParameterContextMenu.DataContext = ctxMenuVm;

                            // Visibility goes through the view model, whose IsAdornerVisible this
                            // view's property is bound to.
                            GetVm().ShowAdorner(true);
                        }

                    });
                    _subscriptionReleases.Add(() => paramMenuEvent.Unsubscribe(paramMenuToken));

                    // Receives request to show the Token context menu from any adorned parameter view
                    var tokenMenuEvent = GetVm().EventAggregator.GetEvent<ShowTokenContextMenuEvent>();
                    var tokenMenuToken = tokenMenuEvent.Subscribe(freight =>
                    {
                        //The freight element could be null as it's possible to call the menu by pressing the SPACE key, in which case
                        //the element value can be taken from the selected element in TokenHierarchyView.
                        if (freight.Element == null && TokenEventHandler.SelectedElement != null)
                            freight.Element = TokenEventHandler.SelectedElement;

                        // If neither the freight nor TokenEventHandler supplies an element, there
                        // is no anchor to position against and the request is dropped.
                        if (freight.Element != null)
                        {
                            this.PositionTokenContextMenu(freight);
                            var ctxMenuVm = GetVm().TokenContextMenu;

                            // Both menus share the ParameterContextMenu control; the token menu's
                            // view model is first filtered to the freight's EnabledActions, then
                            // attached as its data context.
                            ctxMenuVm.FilterMenuItems(freight.EnabledActions);
                            ParameterContextMenu.DataContext = ctxMenuVm;
                            GetVm().ShowAdorner(true);
                        }
                    });
                    _subscriptionReleases.Add(() => tokenMenuEvent.Unsubscribe(tokenMenuToken));

                    // Sync view layer property with viewmodel property
                    BindingOperations.SetBinding(this, IsAdornerVisibleProperty, new Binding("IsAdornerVisible"));

                    // The view model hands the loaded view to Host.StartWindowManagement.
                    GetVm().EventAggregator.GetEvent<UiIsLoadedEvent>().Publish(this);
                }

            };

            // Unloaded mirrors Loaded: it drops every aggregator handler and disposes any splash
            // adorner still held.
            Unloaded += (sender, args) =>
            {
                ReleaseSubscriptions();
                if (_frameworkElementAdorner != null)
                {
                    _frameworkElementAdorner.Dispose();
                }
            };

        }
        #endregion


        #region Properties

        public WindowHandlingEnum WindowHandling
        {
            get { return (WindowHandlingEnum)GetValue(WindowHandlingEnumProperty); }
            set { SetValue(WindowHandlingEnumProperty, value); }
        }

        public bool IsAdornerVisible
        {
            get { return (bool)GetValue(IsAdornerVisibleProperty); }
            set { SetValue(IsAdornerVisibleProperty, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds one log line with this control's actual size, the caller-supplied container size
        /// and the actual sizes of TokenHierarchyView and AutocompleteView; with a null logger the
        /// string is built but not written.
        /// </summary>
        public void ReportSizes(IFbLogger logger, double containerWidth, double containerHeight)
        {
            string size = "%%%%%%%%%%%%%%%%%%%%%% SIZE " +
                          $"{ActualWidth},{ActualHeight}" +
                          $" Container={containerWidth},{containerHeight}" +
                          $" TokenHierarchyView={TokenHierarchyView.ActualWidth},{TokenHierarchyView.ActualHeight}" +
                          $" AutocompleteView={AutocompleteView.ActualWidth},{AutocompleteView.ActualHeight}";

            if (logger != null)
            {
                logger.GetLogger(this).Info(size);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Same lookup as GetVm, exposed publicly; null when the data context is not a
        /// FunctionBuilderViewModel.
        /// </summary>
        public FunctionBuilderViewModel Vm { get { return DataContext as FunctionBuilderViewModel; } }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Anchors the menu near the token's top-right corner, ContextMenuMargin left of its right
        /// edge and ContextMenuMargin below its top, in this control's coordinates; a token at
        /// (100, 40) that is 80 wide gives (173, 47) before clamping.
        /// </summary>
        private void PositionParameterContextMenu(FbParameterTokenView ptv)
        {
            var tokenSize = new Size(ptv.ActualWidth, ptv.ActualHeight);

            var p1 = ptv.TranslatePoint(new Point(0, 0), this);

            // Account for the ParameterContextMenu properties such that its value is also adorned such that when a FlyOut auto-completion window is shown, we do not cover its value.
            var contextMenuPosn = new Point( p1.X + tokenSize.Width - ContextMenuMargin, p1.Y + ContextMenuMargin);

            var contextMenuSize = new Size(ParameterContextMenu.ActualWidth, ParameterContextMenu.ActualHeight);
            var r = new Rect(contextMenuPosn, contextMenuSize);
            // The clamped corner is stored as MainGrid's adorner X and Y offsets.
            this.PushIntoView(ref r);
            AdornerBehavior.SetAdornerOffsetX(MainGrid, r.X);
            AdornerBehavior.SetAdornerOffsetY(MainGrid, r.Y);
        }

        /// <summary>
        /// Anchors the menu at the freight's position inside its element, mapped into this control
        /// and shifted ContextMenuMargin right and down; a point mapping to (50, 20) gives (57, 27)
        /// before clamping.
        /// </summary>
        private void PositionTokenContextMenu(ShowTokenContextMenuEventFreight freight)
        {
            var p1 = freight.Element.TranslatePoint(freight.ElementRelativePosition, this);

            // Account for the ParameterContextMenu properties such that its value is also adorned such that when a FlyOut auto-completion window is shown, we do not cover its value.
            var contextMenuPosn = new Point(p1.X + ContextMenuMargin, p1.Y + ContextMenuMargin);
            var contextMenuSize = new Size(ParameterContextMenu.ActualWidth, ParameterContextMenu.ActualHeight);
            var r = new Rect(contextMenuPosn, contextMenuSize);
            this.PushIntoView(ref r);
            AdornerBehavior.SetAdornerOffsetX(MainGrid, r.X);
            AdornerBehavior.SetAdornerOffsetY(MainGrid, r.Y);
        }


        /// <summary>
        /// Moves the rectangle left or up only when its far edge plus the margin overruns this
        /// control; left and top edges are not checked, so a menu wider than the control gets a
        /// negative X. Example: width 300, X 250, menu width 100: 250 + 100 + 7 = 357 &gt; 300, so
        /// X becomes 300 - 107 = 193.
        /// </summary>
        private void PushIntoView(ref Rect rect)
        {
            // we want to adjust the window if parts of it are hidden
            var containerSize = new Size(ActualWidth, ActualHeight);

            if (rect.X + rect.Width + ContextMenuMargin > containerSize.Width)
            {
                rect.X = containerSize.Width - (rect.Width + ContextMenuMargin);
            }
            if (rect.Y + rect.Height + ContextMenuMargin > containerSize.Height)
            {
                rect.Y = containerSize.Height - (rect.Height + ContextMenuMargin);
            }
        }

        private void ShowSplash()
        {
            var vm = GetVm();
            if (vm == null)
            {
                return;
            }

            // The welcome hints float over the builder until clicked; the click sends the hide
            // request through the splash's view model.
            DestroySplash();
            // The splash view model is resolved from the view model's Unity container and marked
            // Startup before it is attached.
            var splashViewModel = vm.Container.Resolve<SplashViewModel>();
            splashViewModel.Splash = SplashEnum.Startup;
            var tokenSplash = new TokenSplash
            {
                DataContext = splashViewModel,
                Inlines = GetSplashInlines(),
                TailPosition = TokenSplash.TailPositionEnum.None
            };
            // The adorner is kept in the field so DestroySplash and Unloaded can remove it later.
            _frameworkElementAdorner = new FrameworkElementAdorner(tokenSplash, MainGrid) { RelativePositioning = RelativePositioningEnum.Center };
            _frameworkElementAdorner.Show(true);
        }

        /// <summary>
        /// Hides, then disposes the adorner and clears the field, so a repeat call does nothing;
        /// with no view model it returns early even if an adorner exists.
        /// </summary>
        private void DestroySplash()
        {
            var vm = GetVm();
            if (vm == null)
            {
                return;
            }

            if (_frameworkElementAdorner != null)
            {
                _frameworkElementAdorner.Hide();
                _frameworkElementAdorner.Dispose();
                _frameworkElementAdorner = null;
            }
        }

        /// <summary>
        /// Builds the welcome text: a bold 14-point heading whose first part is underlined, four
        /// dark-blue 12-point hint lines each ending in a newline, and a dim-gray 10-point
        /// tab-indented hide prompt.
        /// </summary>
        private IEnumerable<Inline> GetSplashInlines()
        {
            var list = new List<Inline>();

            const int BIG_SIZE = 14;
            const int MEDIUM_SIZE = 12;
            const int SMALL_SIZE = 10;

            var b1 = new SolidColorBrush(Colors.DarkBlue);
            var b3 = new SolidColorBrush(Colors.DimGray);

            //
            // Hints on using Function Builder
            //
            var headingSpan = new Span();
            headingSpan.Inlines.Add(new Underline(new Run { FontWeight = FontWeights.Bold, FontSize = BIG_SIZE, Text = "Welcome to the new FunctionBuilder! " }));
            headingSpan.Inlines.Add(new Run { FontWeight = FontWeights.Bold, FontSize = BIG_SIZE, Text = "Here are some hints...\n" });
            list.Add(headingSpan);
            list.Add(new Run { Foreground = b1, FontSize = MEDIUM_SIZE, Text = "* The function ID is shown in a shaded \"token\". So are the parameters.\n" });
            list.Add(new Run { Foreground = b1, FontSize = MEDIUM_SIZE, Text = "* Type on a token to get a list of matching values. UP and DOWN move in the list.\n" });
            list.Add(new Run { Foreground = b1, FontSize = MEDIUM_SIZE, Text = "* Hit TAB to accept a value. Ctrl-Q removes surrounding \"quotes\".\n" });
            list.Add(new Run { Foreground = b1, FontSize = MEDIUM_SIZE, Text = "* When you are done hit ENTER to save the fomula. (Or ESCAPE to quit.)\n" });

            // The last line is dim gray to set off the 'click to hide' message
            list.Add(new Run { Foreground = b3, FontSize = SMALL_SIZE, Text = "\tClick to hide..." });

            return list.AsEnumerable();
        }
        
        private void ShrinkButtonClick(object sender, RoutedEventArgs e)
        {
            var size = DesiredSize;
            size.Width *= .50;
            size.Height *= .50;
        }

        private void ExpandButtonClick(object sender, RoutedEventArgs e)
        {
            var size = DesiredSize;
            size.Width *= 2.0;
            size.Height *= 2.0;
        }

        /// <summary>
        /// The hand cursor is used only in JoinVirtualScreen mode, and the cursor it replaces is
        /// saved; the leave handler restores it under the same check.
        /// </summary>
        private void DragHandle_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (GetWindowHandling() == WindowHandlingEnum.JoinVirtualScreen)
            {
                _origCursor = DragHandle.Cursor;
                DragHandle.Cursor = Cursors.Hand;
            }
        }

        private void DragHandle_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (GetWindowHandling() == WindowHandlingEnum.JoinVirtualScreen)
            {
                DragHandle.Cursor = _origCursor;
            }
        }

        /// <summary>
        /// Reads the view model's mode, not the WindowHandling dependency property, and falls back
        /// to JoinVirtualScreen when there is no view model.
        /// </summary>
        private WindowHandlingEnum GetWindowHandling()
        {
            var vm = GetVm();
            if (vm != null)
            {
                return vm.WindowHandling;
            }

            return WindowHandlingEnum.JoinVirtualScreen;
        }

        private FunctionBuilderViewModel GetVm()
        {
            return DataContext as FunctionBuilderViewModel;
        }

        /// <summary>
        /// Runs each stored unsubscribe action once and empties the list, so a second call in a row
        /// does nothing.
        /// </summary>
        private void ReleaseSubscriptions()
        {
            foreach (var release in _subscriptionReleases)
            {
                release();
            }
            _subscriptionReleases.Clear();
        }
        #endregion
    }
}
