/*
 * WPF user control whose content comes entirely from its XAML.
 */
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View.AutocompleteDate2
{
    public partial class TimeEditorView : UserControl
    {
        public TimeEditorView()
        {
            // Loads the markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
