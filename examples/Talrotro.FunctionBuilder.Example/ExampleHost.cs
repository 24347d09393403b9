using System;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.DataServer;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;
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
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly Grid _cells = new Grid();
        private readonly UserControl _panel;
        private TextBox _target;
        private Window _builderWindow;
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
            AddCell("A1", "IBM US Equity");
            AddCell("B1", "PX_LAST");
            AddCell("C1", "=BDP(A1,B1)");
            var edit = new Button { Content = "Function builder on C1", Margin = new Thickness(4) };
            edit.Click += (s, e) => SwitchTarget("C1");
            var panel = new StackPanel();
            panel.Children.Add(_cells);
            panel.Children.Add(edit);
            Content = panel;

            _panel = FunctionBuilderStart.Start(_container, this);
            var eventAggregator = _container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<CloseFunctionBuilderEvent>().Subscribe(o => _builderWindow?.Close());
            eventAggregator.GetEvent<SoundEvent>().Subscribe(s => SystemSounds.Beep.Play());
        }

        public WindowHandlingEnum WindowHandling { get; set; }
        public HostingAppEnum HostingApp { get; set; } = HostingAppEnum.Excel;
        public bool IsClosed { get; set; }

        public void SaveFunctionToTarget(IFbTokenHierarchy tokenHierarchy)
        {
            _target.Text = _container.Resolve<IExpressionFormatter>().FormatAsExcelExpression(tokenHierarchy);
        }

        public void AbandonEditToTarget(IFbTokenHierarchy tokenHierarchy)
        {
        }

        public void SetDragHandle(UIElement uiElement)
        {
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
            _windowManager.Initialize((HwndSource)PresentationSource.FromVisual(_builderWindow), new WindowInteropHelper(this).Handle,
                new WindowInteropHelper(_builderWindow).Handle, mainView);
            _windowManager.Activate();
        }

        public void SetPreferredWindowDimensions()
        {
            _widthManager?.SetPreferredWindowWidth();
        }

        /// <summary>
        /// Opens the builder on the named cell, as a click on another cell does while it is open.
        /// </summary>
        public void SwitchTarget(string target)
        {
            if (_builderWindow != null)
            {
                _builderWindow.Content = null;
                _builderWindow.Close();
            }
            _target = _cells.Children.OfType<TextBox>().First(t => t.Name == target.Replace("$", ""));
            var spreadsheet = (Spreadsheet)_container.Resolve<IExternalValueService>();
            _cells.Children.OfType<TextBox>().ToList().ForEach(t => spreadsheet.Cells[t.Name] = t.Text);

            IsClosed = false;
            _builderWindow = new Window { Owner = this, Title = "Function builder", SizeToContent = SizeToContent.Height, Width = 910 };
            _builderWindow.Closed += (s, e) => { _windowManager?.Deactivate(); _dragManager?.Dispose(); _widthManager?.Dispose(); };
            _builderWindow.Content = _panel;
            _builderWindow.Show();
            var formula = _target.Text.StartsWith("=") ? _container.Resolve<IExpressionParser>().Parse(_target.Text) : null;
            var viewModel = _container.Resolve<FunctionBuilderViewModel>();
            if (formula != null) viewModel.Initialize(formula); else viewModel.Initialize();
        }

        private void AddCell(string name, string text)
        {
            var row = _cells.RowDefinitions.Count;
            _cells.RowDefinitions.Add(new RowDefinition());
            var label = new Label { Content = name };
            var cell = new TextBox { Name = name, Text = text, Margin = new Thickness(2) };
            Grid.SetRow(label, row);
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, 1);
            _cells.Children.Add(label);
            _cells.Children.Add(cell);
        }

        [STAThread]
        public static void Main()
        {
            new Application().Run(new ExampleHost());
        }
    }
}
