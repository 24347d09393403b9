/*
 * Code-behind that only runs the XAML initialization; the control adds no handlers or state of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for AutocompleteFieldListView.xaml
    /// </summary>
    public partial class AutocompleteFieldListView : UserControl
    {
        public AutocompleteFieldListView()
        {
            InitializeComponent();
        }
    }
}
