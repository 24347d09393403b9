using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Shows a parameter token and asks for its menu: the menu button, or the token's IsShowMenu
    /// turning true, publishes ShowParameterContextMenuEvent with this view, which FunctionBuilderView
    /// places the parameter context menu beside.
    /// </summary>
    public partial class FbParameterTokenView : UserControl
    {
        public FbParameterTokenView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is FbParameterTokenViewModel oldVm)
            {
                oldVm.PropertyChanged -= OnVmPropertyChanged;
            }
            if (e.NewValue is FbParameterTokenViewModel newVm)
            {
                newVm.PropertyChanged += OnVmPropertyChanged;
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
