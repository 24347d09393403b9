/*
 * Returns true when the mouse target is a RepeatButton, Thumb or Rectangle, treating those
 * elements as lying outside scrolled content; sender is ignored.
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Shapes;
    public static class ScrollBarHelper
    {
        public static bool IsDoubleClickOutsideOfScrolledContent(
            object sender,
            MouseButtonEventArgs e)
        {
            return e.MouseDevice.Target is RepeatButton ||
                   e.MouseDevice.Target is Thumb ||
                   e.MouseDevice.Target is Rectangle;
        }
    }
}
