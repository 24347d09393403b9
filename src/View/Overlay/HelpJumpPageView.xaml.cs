using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View.Overlay
{
    /// <summary>
    /// Interaction logic for HelpJumpPageView.xaml
    /// </summary>
    public partial class HelpJumpPageView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no logic lives here.
        /// </summary>
        public HelpJumpPageView()
        {
            InitializeComponent();
        }
    }
}
