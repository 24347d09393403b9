/*
 * Implements a context menu whose input handlers are public members exposed through
 * IKeyboardEventConsumer. Every one of these handlers marks its event handled, so the parent
 * control receives none of these events while the menu is active. Up and Down move the view
 * model's selection, Enter or Tab execute it, and Escape aborts. A right-button release aborts
 * when the menu has items, and a left-button release aborts it as well. Clicking an item border
 * executes the selection only when the press and release land on the same point, and hovering
 * swaps the border brush.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for ContextMenu.xaml
    /// </summary>
    public partial class ContextMenu : UserControl, IKeyboardEventConsumer
    {
        /// <summary>
        /// Both brushes are shared by all item borders: entering a border applies the dark one,
        /// leaving restores the light one.
        /// </summary>
        private SolidColorBrush _mouseOverBrush = new SolidColorBrush(Colors.DimGray);
        private SolidColorBrush _unselectedBackgroundBrush = new SolidColorBrush(Colors.LightGray);
        /// <summary>
        /// Position of the last left press relative to the pressed item border; a release executes
        /// only at exactly this point.
        /// </summary>
        private Point _lastLeftMouseDownPoint;

        public ContextMenu()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// InitializeUiEventConsumer is called by the
        /// EventConsumerRegistrationViewBehavior object that's attached to the View.
        /// It gives the View an opportunity to do any one time setup
        /// tasks for itself, such as setting focus to some part of its UI.
        /// </summary>
        public void InitializeUiEventConsumer()
        {

        }

        public void HandleKeyboardEvent(object sender, KeyEventArgs keyEventArgs)
        {
            // Marked handled before the view model check, so every key is swallowed, including
            // keys outside the switch and keys pressed when there is no view model.
            keyEventArgs.Handled = true;
            ContextMenuViewModel vm = GetVm();
            if (vm != null)
            {
                switch (keyEventArgs.Key)
                {
                    case Key.Up:
                        vm.MoveSelectionUp();
                        break;
                    case Key.Down:
                        vm.MoveSelectionDown();
                        break;
                    case Key.Enter:
                    // Tab falls through to Enter, so both keys execute the current selection.
                    case Key.Tab:
                        vm.ExecuteSelection();
                        break;
                    case Key.Escape:
                        vm.AbortMenu();
                        break;
                }
            }

        }

        /// <summary>
        /// Intercepts all mouse wheel events so that the main parent control
        /// doesn't get them. Fields that support overrides can be scrolled using
        /// the mouse wheel, but we don't want that to happen while the context menu
        /// is active.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="mouseWheelEventArgs"></param>
        public void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs mouseWheelEventArgs)
        {
            mouseWheelEventArgs.Handled = true;
        }

        public void HandlePreviewMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            mouseButtonEventArgs.Handled = true;
        }

        public void HandlePreviewMouseRightButtonUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            mouseButtonEventArgs.Handled = true;
            // With an empty item list the release is still consumed, but the menu is not aborted.
            if (GetVm() != null && GetVm().MenuItems.Any())
            {
                GetVm().AbortMenu();
            }
        }

        public void HandlePreviewMouseRightButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            mouseButtonEventArgs.Handled = true;
        }

        public void HandlePreviewMouse(object sender, MouseEventArgs mouseEventArgs)
        {
            mouseEventArgs.Handled = true;
        }


        public void HandlePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            mouseButtonEventArgs.Handled = true;
            // ButtonState is the state of the button that changed and LeftButton is the left
            // button's current state; on a left release both read Released, so the menu is
            // aborted.
            if (mouseButtonEventArgs.ButtonState == mouseButtonEventArgs.LeftButton && GetVm() != null)
            {
                GetVm().AbortMenu();
            }
        }

        public void HandlePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            mouseButtonEventArgs.Handled = true;
        }

        public void HandlePreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            mouseButtonEventArgs.Handled = true;
        }

        /// <summary>
        /// For unit test.
        /// </summary>
        /// <returns></returns>
        public ContextMenuViewModel GetVm()
        {
            // Returns null instead of throwing, so callers check the result before use.
            return this.DataContext as ContextMenuViewModel;
        }

        private void MenuItemBorder_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == e.LeftButton)
            {
                // The position is taken relative to the border that received the press, matching
                // the measurement on release.
                this._lastLeftMouseDownPoint = e.GetPosition((IInputElement) sender);
            }
        }

        private void MenuItemBorder_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Points must be exactly equal: pressed at (10, 5) and released at (10, 6) does not
            // execute, so any movement between press and release cancels the click.
            if (e.ButtonState == e.LeftButton && (e.GetPosition((IInputElement) sender) == this._lastLeftMouseDownPoint) && GetVm() != null)
            {
                GetVm().ExecuteSelection();
            }
        }

        private void MenuItemBorder_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                // Only Border senders are restyled; any other sender leaves the brushes unchanged.
                border.BorderBrush = this._mouseOverBrush;
            }
        }

        private void MenuItemBorder_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                // Restores the shared light brush, undoing the hover brush set on mouse enter.
                border.BorderBrush = this._unselectedBackgroundBrush;
            }
        }

    }
}
