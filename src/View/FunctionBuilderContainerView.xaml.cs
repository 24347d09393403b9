/*
 * Hosts a FunctionBuilderView and wires it up once loaded. It copies the window-handling mode from
 * an IHost data context onto the inner view. It hands WidthHandle and the inner view to the inner
 * view model's Host. It narrows the border when both the IsWindows10 and IsEnabledForW10Chrome
 * checks pass. FbView exposes the inner view to callers.
 */
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.ApiSettings;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;


namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for FunctionBuilderContainerView.xaml
    /// </summary>
    public partial class FunctionBuilderContainerView : UserControl
    {

        #region Constructors

        public FunctionBuilderContainerView()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                // Pass WindowHandling up to the UserControl
                var vm = DataContext as IHost;
                if (vm != null)
                {
                    FunctionBuilderView.WindowHandling = vm.WindowHandling;
                }

                // The Host is reached through the inner view's own data context, not this
                // control's, so either cast can fail independently and each step is skipped on its
                // own.
                var hostVm = FunctionBuilderView.DataContext as FunctionBuilderViewModel;
                if (hostVm != null)
                {
                    hostVm.Host.SetWidthHandle(WidthHandle, FunctionBuilderView);
                }

                // Only when both checks pass do the left and bottom sides get one unit of border
                // each while the top and right get none.
                if (OSVersionFromRegistryHelper.IsWindows10() && ApiRegistrySettings.IsEnabledForW10Chrome())
                {
                    FbBorder.BorderThickness = new Thickness(1, 0, 0, 1);
                }
            };

        }
        #endregion

        #region Properties

        public FunctionBuilderView FbView
        {
            get
            {
                return this.FunctionBuilderView;
            }
        }
        #endregion
    }
}
