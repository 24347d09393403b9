/*
 * Code-behind for a user control whose constructor only calls InitializeComponent to build the
 * visual tree declared in its XAML.
 */
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View.FilterUi
{
    /// <summary>
    /// Interaction logic for AutocompleteParameterIdFilterUiView.xaml
    /// </summary>
    public partial class AutocompleteParameterIdFilterUiView : UserControl
    {
        public AutocompleteParameterIdFilterUiView()
        {
            InitializeComponent();
        }
    }
}
