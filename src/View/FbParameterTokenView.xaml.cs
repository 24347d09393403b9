using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Shows a parameter token and asks for its menu: the menu button, or the token's IsShowMenu
    /// turning true while this view is loaded, publishes ShowParameterContextMenuEvent with this
    /// view, beside which FunctionBuilderView places the parameter context menu.
    /// </summary>
    public partial class FbParameterTokenView : UserControl
    {
        public FbParameterTokenView()
        {
            InitializeComponent();

            DataContextChanged += (sender, args) =>
            {
                Watch(args.OldValue, false);
                Watch(args.NewValue, IsLoaded);
            };
            Loaded += (sender, args) => Watch(DataContext, true);
            Unloaded += (sender, args) => Watch(DataContext, false);
        }

        /// <summary>
        /// The handler is removed first, so a view model is never watched twice by one view.
        /// </summary>
        private void Watch(object dataContext, bool doWatch)
        {
            if (dataContext is FbParameterTokenViewModel vm)
            {
                vm.PropertyChanged -= OnVmPropertyChanged;
                if (doWatch)
                {
                    vm.PropertyChanged += OnVmPropertyChanged;
                }
            }
        }

        private void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsShowMenu" && ((FbParameterTokenViewModel)sender).IsShowMenu)
            {
                ShowMenu();
            }
        }

        private void MenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowMenu();
        }

        private void ShowMenu()
        {
            var vm = DataContext as FbParameterTokenViewModel;
            if (vm != null && vm.EventAggregator != null)
            {
                vm.EventAggregator.GetEvent<ShowParameterContextMenuEvent>().Publish(this);
            }
        }
    }
}
