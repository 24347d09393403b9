/*
 * Loads a web page into the embedded Browser control once this control has loaded, taking the
 * address from a BrowserViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for BrowserView.xaml
    /// </summary>
    public partial class BrowserView : UserControl
    {
        public BrowserView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The data context is read at Loaded, not in the constructor; if it is not a
            // BrowserViewModel, GetVm returns null and no navigation happens.
            var vm = GetVm();
            if (vm != null)
            {
                Browser.Navigate(vm.Url);
            }
        }

        BrowserViewModel GetVm()
        {
            return DataContext as BrowserViewModel;
        }
    }
}
