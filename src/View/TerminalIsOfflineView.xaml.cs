/*
 * Code-behind whose only work is loading this control's XAML-defined content in the constructor;
 * it holds no state or logic of its own.
 */
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for TerminalIsOfflineView.xaml
    /// </summary>
    public partial class TerminalIsOfflineView : UserControl
    {
        public TerminalIsOfflineView()
        {
            InitializeComponent();
        }
    }
}
