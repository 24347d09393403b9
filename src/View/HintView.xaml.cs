/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for HintView.xaml
    /// </summary>
    public partial class HintView : UserControl
    {
        readonly List<System.Windows.TriggerBase> _originalTriggers = new List<System.Windows.TriggerBase>();

        public HintView()
        {
            InitializeComponent();
        }
    }
}
