using System;
using System.Windows;
using System.Windows.Input;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.Behaviors
{
    /// <summary>
    /// Binds the element that shows a token (not in edit) to its FbTokenViewModel: clicks, the
    /// arrow, Home, End and Ctrl+Space keys and typed text become user actions on that token.
    /// Handled events do not reach the enclosing token's element.
    /// </summary>
    public class TokenEventHandler
    {
        /// <summary>
        /// The element of the selected token, where a context menu opened with no element of its
        /// own is placed; null when no selected token has an element.
        /// </summary>
        public static UIElement SelectedElement
        {
            get { return TokenEventBehavior.GetSelectedElement(); }
        }

        public UIElement Element { get; private set; }

        public FbTokenViewModel Vm { get; private set; }

        public void Attach(UIElement element, FbTokenViewModel vm)
        {
            Vm = vm;
            ReleaseEventHandlers();
            Element = element;
            Element.Focusable = true;
            Element.MouseLeftButtonDown += MouseLeftButtonDown;
            Element.MouseRightButtonUp += MouseRightButtonUp;
            Element.KeyDown += KeyDown;
            Element.TextInput += TextInput;
            Vm.RequestFocusEvent += RequestFocusEvent;
            RequestFocusIfIsRequestingFocus();
        }

        public void Detach()
        {
            ReleaseEventHandlers();
            Vm = null;
        }

        private void ReleaseEventHandlers()
        {
            if (Element != null)
            {
                Element.MouseLeftButtonDown -= MouseLeftButtonDown;
                Element.MouseRightButtonUp -= MouseRightButtonUp;
                Element.KeyDown -= KeyDown;
                Element.TextInput -= TextInput;
                Element = null;
            }

            if (Vm != null)
            {
                Vm.RequestFocusEvent -= RequestFocusEvent;
            }
        }

        private void RequestFocusEvent(object sender, EventArgs eventArgs)
        {
            RequestFocusIfIsRequestingFocus();
        }

        private void RequestFocusIfIsRequestingFocus()
        {
            if (Vm != null && Vm.IsFocus && !Element.IsKeyboardFocused)
            {
                Element.Focus();
            }
        }

        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            args.Handled = true;
            SendUserAction(args.ClickCount == 2 ? UserActionEnum.DoubleClick : UserActionEnum.Click);
        }

        /// <summary>
        /// The click position is relative to the element, so the context menu can be placed beside it.
        /// </summary>
        private void MouseRightButtonUp(object sender, MouseButtonEventArgs args)
        {
            args.Handled = true;
            SendUserAction(UserActionEnum.RightClick, null,
                new ShowTokenContextMenuEventFreight { Element = Element, ElementRelativePosition = args.GetPosition(Element) });
        }

        private void KeyDown(object sender, KeyEventArgs args)
        {
            bool isCtrl = KeyboardDeviceHelper.IsCtrl(args.KeyboardDevice);
            switch (args.Key)
            {
                case Key.Left:
                    SendUserAction(isCtrl ? UserActionEnum.CtrlLeft : UserActionEnum.Left);
                    break;
                case Key.Right:
                    SendUserAction(isCtrl ? UserActionEnum.CtrlRight : UserActionEnum.Right);
                    break;
                case Key.Home:
                    SendUserAction(UserActionEnum.Home);
                    break;
                case Key.End:
                    SendUserAction(UserActionEnum.End);
                    break;
                case Key.Space when isCtrl:
                    SendUserAction(UserActionEnum.ControlSpacebar);
                    break;
                default:
                    return;
            }
            args.Handled = true;
        }

        /// <summary>
        /// Typing on a token sends the typed text; control characters and white space are not sent.
        /// </summary>
        private void TextInput(object sender, TextCompositionEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.Text) && !char.IsControl(args.Text, 0))
            {
                args.Handled = true;
                SendUserAction(UserActionEnum.TypeOnToken, args.Text);
            }
        }

        /// <summary>
        /// Text stays null but for typing: the manager copies any text into the token in edit.
        /// </summary>
        private void SendUserAction(UserActionEnum userAction, string text = null, object freight = null)
        {
            if (Vm != null)
            {
                UserActionSender.SendUserAction(Vm.EventAggregator,
                    new UserActionData { UserAction = userAction, OriginatingToken = Vm, Text = text, Freight = freight });
            }
        }
    }
}
