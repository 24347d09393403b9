using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for TestView.xaml
    /// </summary>
    public partial class TestView : UserControl
    {
        /// <summary>
        /// Content is defined entirely in the XAML. The constructor only loads the markup.
        /// </summary>
        public TestView()
        {
            InitializeComponent();
        }
    }
}
