/*
 * Shows a horizontal resize cursor while the mouse is over the Handle element and restores the
 * earlier cursor when it leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Talrotro.FunctionBuilder.UI.Controls
{
    /// <summary>
    /// Interaction logic for WidthHandleControl.xaml
    /// </summary>
    public partial class WidthHandleControl
    {
        Cursor _origCursor;

        public WidthHandleControl()
        {
            InitializeComponent();
        }

        void Handle_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor in place on entry is saved, so leaving restores that one.
            _origCursor = this.Handle.Cursor;
            this.Handle.Cursor = Cursors.SizeWE;
        }

        void Handle_OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.Handle.Cursor = _origCursor;
        }
    }
}
