/*
 * Wraps an embedded browser control: Navigate passes the caller's source string straight on to
 * HelpWebBrowser.
 */
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for FunctionBuilderHelpView.xaml
    /// </summary>
    public partial class FunctionBuilderHelpView : UserControl
    {
        public FunctionBuilderHelpView()
        {
            InitializeComponent();
        }

        public void Navigate(string source)
        {
            HelpWebBrowser.Navigate(source);
        }
    }
}
