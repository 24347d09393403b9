/*
 * Code-behind for the preferences user control; the constructor only builds the XAML-declared
 * tree, and no other logic or event handler lives here.
 */
using Talrotro.FunctionBuilder.UI.ViewModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.UI.ViewModel.Overlay;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for UserPreferencesView.xaml
    /// </summary>
    public partial class UserPreferencesView : UserControl
    {
        public UserPreferencesView()
        {
            InitializeComponent();
        }
    }
}
