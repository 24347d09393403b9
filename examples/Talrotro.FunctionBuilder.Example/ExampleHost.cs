/*
 * Builds a small WPF window of labelled text-box cells and runs the function builder in a second
 * window that the host owns. The constructor creates that builder window once, fills it through
 * FunctionBuilderStart.Start with the shared Unity container, and subscribes to the builder's
 * close, sound and positioning events. The builder then calls back through IHost. The handle
 * callbacks hand the builder window's handle to the drag, width and window managers, and
 * SaveFunctionToTarget writes the formatted formula into the target cell. SwitchTarget sets that
 * target: it copies each cell's text into the Spreadsheet service, shows the window and
 * initializes the view model once the dispatcher is idle.
 */
using System;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.DataServer;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Win32;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.WIndowManagement;
using Unity;

namespace Talrotro.FunctionBuilder.Example
{
    /// <summary>
    /// The spreadsheet's part: a window of a few cells, one of which holds the formula. It opens the
    /// builder on that cell, writes back what the builder saves and hands the window handling on to
    /// the builder's own window managers.
    /// </summary>
    public class ExampleHost : Window, IHost
    {
        /// <summary>
        /// Win32 SetWindowPos flags: SWP_NOSIZE keeps the current size, so the zero width and
        /// height passed below are ignored, and SWP_SHOWWINDOW shows the window.
        /// </summary>
        private const uint SwpNoSize = 0x0001;
        private const uint SwpShowWindow = 0x0040;
        /// <summary>
        /// The host resolves its formatter, parser, view model and managers from the same container
        /// it passes to FunctionBuilderStart.Start.
        /// </summary>
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly Grid _cells = new Grid();
        private readonly Window _builderWindow;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The cell being edited, null until SwitchTarget picks one; SaveFunctionToTarget writes
        /// into it.
        /// </summary>
        private TextBox _target;
        /// <summary>
        /// Created by the IHost callbacks below, so each stays null until the builder calls its
        /// method.
        /// </summary>
        private WindowManager _windowManager;
        private WidthManager _widthManager;
        private DragManager _dragManager;

        public ExampleHost()
        {
            Title = "Example host";
            Width = 520;
            SizeToContent = SizeToContent.Height;
            _cells.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _cells.ColumnDefinitions.Add(new ColumnDefinition());
            // AddCell adds one grid row per call, so these become rows 0 to 2; C1's formula refers
            // to the other two cells.
            AddCell("A1", "IBM US Equity");
            AddCell("B1", "PX_LAST");
            AddCell("C1", "=BDP(A1,B1)");
            var edit = new Button { Content = "Function builder on C1", Margin = new Thickness(4) };
            edit.Click += (s, e) => SwitchTarget("C1");
            var panel = new StackPanel();
            panel.Children.Add(_cells);
            panel.Children.Add(edit);
            Content = panel;

            // One builder window for the host's life: the builder's views subscribe their events once.
            _builderWindow = new Window { Title = "Function builder", SizeToContent = SizeToContent.Height, Width = WidthManager.DefaultWidowWidth };
            _builderWindow.Content = FunctionBuilderStart.Start(_container, this);
            // Resolved only after Start has been given the container.
            _eventAggregator = _container.Resolve<IEventAggregator>();
            _eventAggregator.GetEvent<CloseFunctionBuilderEvent>().Subscribe(o => _builderWindow.Hide());
            _eventAggregator.GetEvent<SoundEvent>().Subscribe(s => SystemSounds.Beep.Play());
            // The window manager hides the window while it takes it over and asks for it to be shown
            // once its size is known: here, below the cells.
            _eventAggregator.GetEvent<PositionAndShowFunctionBuilderEvent>().Subscribe(o =>
                Win32ApiImports.SetWindowPos(new WindowInteropHelper(_builderWindow).Handle, IntPtr.Zero, (int)Left, (int)(Top + ActualHeight), 0, 0, SwpNoSize | SwpShowWindow));
        }

        public WindowHandlingEnum WindowHandling { get; set; }
        public HostingAppEnum HostingApp { get; set; } = HostingAppEnum.Excel;
        public bool IsClosed { get; set; }

        public void SaveFunctionToTarget(IFbTokenHierarchy tokenHierarchy)
        {
            // Replaces the whole cell text with the hierarchy written as a spreadsheet expression.
            _target.Text = _container.Resolve<IExpressionFormatter>().FormatAsExcelExpression(tokenHierarchy);
        }

        /// <summary>
        /// An abandoned edit leaves the cell as it was.
        /// </summary>
        public void AbandonEditToTarget(IFbTokenHierarchy tokenHierarchy)
        {
        }

        public void SetDragHandle(UIElement uiElement)
        {
            // EnsureHandle creates the builder window's Win32 handle if it has none yet, so this
            // works even before the window is shown.
            _dragManager = new DragManager(new WindowInteropHelper(_builderWindow).EnsureHandle(), uiElement);
        }

        public void SetWidthHandle(UserControl widthHandle, FrameworkElement functionBuilderView)
        {
            _widthManager = _container.Resolve<WidthManager>();
            _widthManager.Initialize(new WindowInteropHelper(_builderWindow).EnsureHandle(), widthHandle, functionBuilderView);
        }

        public void StartWindowManagement(UserControl mainView)
        {
            _windowManager = _container.Resolve<WindowManager>();
            // Unlike the other managers, this reads Handle and the HwndSource without
            // EnsureHandle, so it expects the builder window to already have a handle.
            _windowManager.Initialize((HwndSource)PresentationSource.FromVisual(_builderWindow), new WindowInteropHelper(this).Handle,
                new WindowInteropHelper(_builderWindow).Handle, mainView);
            _windowManager.Activate();
        }

        public void SetPreferredWindowDimensions()
        {
            // Does nothing until SetWidthHandle has created the width manager.
            _widthManager?.SetPreferredWindowWidth();
        }

        /// <summary>
        /// Opens the builder on the named cell, as a click on another cell does while it is open.
        /// </summary>
        public void SwitchTarget(string target)
        {
            // Removing "$" lets an absolute reference find its cell: "$C$1" finds "C1". First
            // throws when no cell has that name.
            _target = _cells.Children.OfType<TextBox>().First(t => t.Name == target.Replace("$", ""));
            // The cast expects the container's IExternalValueService to be a Spreadsheet.
            var spreadsheet = (Spreadsheet)_container.Resolve<IExternalValueService>();
            // Takes a snapshot of every cell's current text by name, so references such as A1
            // resolve to what the cell holds now.
            _cells.Children.OfType<TextBox>().ToList().ForEach(t => spreadsheet.Cells[t.Name] = t.Text);
            Title = "Example host - " + _target.Name;
            _eventAggregator.GetEvent<HostTitleChangedEvent>().Publish(null);

            IsClosed = false;
            // As owner, the host keeps the builder window above it.
            _builderWindow.Owner = this;
            _builderWindow.Show();
            // Only text starting with "=" is parsed: "=BDP(A1,B1)" gives a formula, while "IBM US
            // Equity" gives null and an empty builder.
            var formula = _target.Text.StartsWith("=") ? _container.Resolve<IExpressionParser>().Parse(_target.Text) : null;
            var viewModel = _container.Resolve<FunctionBuilderViewModel>();
            // After the builder's views have loaded and subscribed their events.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                if (formula != null)
                {
                    viewModel.Initialize(formula);
                }
                else
                {
                    viewModel.Initialize();
                }
            }));
        }

        private void AddCell(string name, string text)
        {
            // The row index is the count before adding, so the first cell goes to row 0 and the
            // third to row 2.
            var row = _cells.RowDefinitions.Count;
            _cells.RowDefinitions.Add(new RowDefinition());
            var label = new Label { Content = name };
            var cell = new TextBox { Name = name, Text = text, Margin = new Thickness(2) };
            // A cell picked while the builder is open goes to it, as a spreadsheet's selection does.
            cell.GotKeyboardFocus += (s, e) =>
            {
                // Refocusing the target cell itself, or any cell while the builder is hidden,
                // sends nothing.
                if (_builderWindow.IsVisible && cell != _target)
                {
                    UserActionSender.SendUserAction(_eventAggregator, new UserActionData { UserAction = UserActionEnum.SelectionChangeInExcel, Text = name });
                }
            };
            Grid.SetRow(label, row);
            Grid.SetRow(cell, row);
            // Labels stay in the auto-sized column 0, and the cell takes column 1 with the
            // remaining width.
            Grid.SetColumn(cell, 1);
            _cells.Children.Add(label);
            _cells.Children.Add(cell);
        }

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Run makes the host the main window, so closing it ends the application even while
            // the builder window is still open.
            new Application { ShutdownMode = ShutdownMode.OnMainWindowClose }.Run(new ExampleHost());
        }
    }
}
