/*
 * Receives WPF keyboard and preview mouse events through methods whose signatures match the
 * standard sender-and-args handlers, so they can be attached directly as event handlers.
 * InitializeUiEventConsumer comes first. The mouse handlers cover the wheel, a general mouse
 * event, and down and up for each button. Preview events tunnel from the root downward, so a
 * consumer attached high in the tree sees them before the target element does.
 */
using System.Windows.Input;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IKeyboardEventConsumer
    {
        void InitializeUiEventConsumer();
        void HandleKeyboardEvent(object sender, KeyEventArgs keyEventArgs);

        void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs mouseWheelEventArgs);
        void HandlePreviewMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs);
        void HandlePreviewMouseRightButtonUp(object sender, MouseButtonEventArgs mouseButtonEventArgs);
        void HandlePreviewMouseRightButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs);
        void HandlePreviewMouse(object sender, MouseEventArgs mouseEventArgs);
        void HandlePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs mouseButtonEventArgs);
        void HandlePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs);
        void HandlePreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs);
    }
}
