/*
 * Binds one TextBox to an FbTextTokenViewModel, turning editing keys, mouse clicks and text edits
 * into UserActionData sent through the view model's SendUserActionSynchronous. Attach subscribes
 * to the box's key, mouse and text events and to the view model's focus and simulated-Enter
 * events. It then queues the view model's text onto the dispatcher and sizes the box; Detach
 * releases those subscriptions. Command keys send an action at once after stopping the pending
 * timed send, while ordinary typing is recorded in Vm.TextBoxState and forwarded as TextChanged
 * after a 500 millisecond delay. Text pushed back from the view model goes through SetText, which
 * keeps or resets the caret depending on whether the text matches what the box last reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Helpers;
using Talrotro.FunctionBuilder.Common.Threading;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.Behaviors
{
    /// <summary>
    /// This behavior binds a TextBox to an FbTextTokenViewModel.
    /// </summary>
    public class TextBoxEventHandler
    {
        /// <summary>
        /// Padding in device-independent units, added to the measured text width both in the grow
        /// test and in the new width.
        /// </summary>
        private const double TEXT_WIDTH_MARGIN = 5.0;

        /// <summary>
        /// Dispatcher of the thread that created the handler; SetInitialText queues its write onto
        /// it with BeginInvoke.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        private TextBox _textBox;

        /// <summary>
        /// True only while SetInitialText(string) writes the text, so the TextChanged that write
        /// raises is not forwarded back to the view model.
        /// </summary>
        private bool _localInhibitTextUpdates = false;
        /// <summary>
        /// Last text forwarded from TextChanged; a change event carrying the same text records
        /// nothing and schedules no send.
        /// </summary>
        private string _prevText = null;
        /// <summary>
        /// Calls DelayedSendTextChanged on this thread's dispatcher after a 500 millisecond Delay;
        /// SendUserAction stops it first, since its own action already carries the current text.
        /// </summary>
        private TimedAction<string> _textChangedTimedAction;
        /// <summary>
        /// Set on PreviewMouseDown when the right button is pressed and read on PreviewMouseUp; the
        /// next mouse down overwrites it.
        /// </summary>
        private bool _rightButtonDown;
        /// <summary>
        /// Set after AppendYellowKey rewrites the text and cleared at the start of each key down,
        /// so until the next key press a SetText call moves the caret to the end instead of
        /// restoring a saved selection.
        /// </summary>
        private bool _lastKeyWasYellowKey;

        public TextBoxEventHandler()
        {
            // Identifies this handler in the focus log message.
            MyGuid = Guid.NewGuid();
            _textChangedTimedAction = new TimedAction<string>
                                          {
                                              Action = DelayedSendTextChanged,
                                              ActionDispatcher = Dispatcher.CurrentDispatcher,
                                              Delay = new TimeSpan(0,0,0,0,500)
                                          };
        }

        public Guid MyGuid { get; private set;}

        public FbTextTokenViewModel Vm { get; private set; }

        public void Attach(TextBox element, FbTextTokenViewModel vm)
        {
            // ReleaseEventHandlers runs after Vm is replaced, so it drops the previous box's
            // subscriptions but unsubscribes only the incoming view model; Focusable is forced on
            // so the focus requests below can succeed.
            Vm = vm;
            ReleaseEventHandlers();
            _textBox = element;
            _textBox.Focusable = true;
            AttachEventHandlers();

            // Sizes the box for its current text straight away, before any TextChanged arrives.
            AdjustTextBoxWidth();
        }

        public void Detach()
        {
            ReleaseEventHandlers();
            // Vm is cleared only after releasing because ReleaseEventHandlers needs it to
            // unsubscribe; a timed text send that fires later then finds Vm null and sends
            // nothing.
            Vm = null;
        }

        private void ReleaseEventHandlers()
        {
            if (_textBox != null)
            {
                _textBox.PreviewKeyDown -= PreviewKeyDown;
                _textBox.KeyDown -= KeyDown;
                _textBox.PreviewMouseDown -= PreviewMouseDown;
                _textBox.PreviewMouseUp -= PreviewMouseUp;
                _textBox.TextChanged -= TextChanged;
                // Dropping the reference makes a repeated release, and AttachEventHandlers without
                // a box, do nothing.
                _textBox = null;
            }

            if (Vm != null)
            {
                Vm.RequestFocusEvent -= RequestFocusEvent;
                Vm.SimulateEnterEvent -= SimulateEnterEvent;
            }
        }

        private void AttachEventHandlers()
        {
            if (_textBox != null)
            {
                _textBox.PreviewKeyDown += PreviewKeyDown;
                _textBox.KeyDown += KeyDown;
                _textBox.PreviewMouseDown += PreviewMouseDown;
                _textBox.PreviewMouseUp += PreviewMouseUp;
                Vm.RequestFocusEvent += RequestFocusEvent;
                Vm.SimulateEnterEvent += SimulateEnterEvent;
                // Focus is applied now, but SetInitialText only queues the write, so the write
                // runs after TextChanged is subscribed below.
                RequestFocusIfIsRequestingFocus();
                SetInitialText();

                // set this last so that it actually functions
                _textBox.TextChanged += TextChanged;
            }
            
        }

        private void RequestFocusEvent(object sender, EventArgs eventArgs)
        {
            RequestFocusIfIsRequestingFocus();
        }

        private void SimulateEnterEvent(object sender, SimulateEnterEventArgs eventArgs)
        {
            SendUserAction(UserActionEnum.Enter);
            // Tells whoever raised the event that a handler sent the Enter action.
            eventArgs.DidTriggerEnterEvent = true;
        }

        private void RequestFocusIfIsRequestingFocus()
        {
            try
            {
                // Acts only while the view model asks for focus, and Focus is skipped when the box
                // already has keyboard focus.
                if (Vm != null && Vm.IsFocus)
                {
                    if (!_textBox.IsKeyboardFocused)
                    {
                        DebugAndLogInfo(
                            $"******* TextBoxEventHandler ({MyGuid}) vm ({Vm.UniqueIdentifier}) Focus TextBox string: {_textBox.Text}");
                        _textBox.Focus();
                    }

                    // A caret at 0 with no selection in non-empty text is moved to the end, e.g.
                    // text "SUM" gives Select(3, 0); any other caret position is left as it is.
                    if(_textBox.SelectionStart == 0 && _textBox.SelectionLength == 0 && !string.IsNullOrEmpty(_textBox.Text))
                    {
                        _textBox.Select(_textBox.Text.Length, 0);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, and they are logged only while Vm is set.
                DebugAndLogException("error in TextBoxEventHandler: ", e);
            }
        }
        private void SetInitialText()
        {
            // Null or empty view-model text queues nothing, leaving the box's text unchanged.
            if (Vm != null && !string.IsNullOrEmpty(Vm.Text))
            {
                // dispatcher Invoke doesn't seem to work when updating while an observable collection is being
                // enumerated, so we have to use BeginInvoke, but with an immutable string because of scope issues.
                _dispatcher.BeginInvoke(new Action<string>(SetInitialText), DispatcherPriority.Normal, Vm.Text);
            }
        }

        private void SetInitialText(string s)
        {
            _localInhibitTextUpdates = true;
            SetText(s);
            _localInhibitTextUpdates = false;

        }

        private void SetText(string s)
        {
            // Text that differs from what the box last recorded, or any text after a yellow-key
            // rewrite, counts as new, and the caret goes to the end if it lands at 0. Text equal
            // to the recorded state echoes the user's own typing, so the saved selection is
            // restored: with state ("abc", 2, 0) and s = "abc", the caret returns to index 2.
            if (!string.Equals(Vm.TextBoxState.Text, s) || _lastKeyWasYellowKey)
            {
                _textBox.Text = s;
                if (_textBox.SelectionStart == 0 && _textBox.SelectionLength == 0 && !string.IsNullOrEmpty(_textBox.Text))
                {
                    _textBox.Select(_textBox.Text.Length, 0);
                }
            }
            else
            {
                // allow the textbox to maintain its own selection and cursor position
                _textBox.Text = s;
                _textBox.SelectionStart = Vm.TextBoxState.SelectionStart;
                _textBox.SelectionLength = Vm.TextBoxState.SelectionLength;
            }
        }

        private void KeyDown(object sender, KeyEventArgs args)
        {
            _lastKeyWasYellowKey = false;
            var keyChordParts = KeyboardDeviceHelper.GetKeyChordParts(args.KeyboardDevice);
            switch (args.Key)
            {
                // With Alt held WPF reports Key.System, so Alt+Enter is caught by its SystemKey.
                case Key.Enter:
                case Key.System when args.SystemKey == Key.Enter:
                    {
                        args.Handled = true;
                        // Alt held turns Enter into AltEnter; in both cases the key is marked
                        // handled so it goes no further.
                        SendUserAction(KeyboardDeviceHelper.IsAlt(args.KeyboardDevice)
                                            ? UserActionEnum.AltEnter
                                            : UserActionEnum.Enter);
                        break;
                    }
                case Key.Escape:
                {
                    args.Handled = true;
                    SendUserAction(UserActionEnum.Escape);
                    break;
                }
                case Key.Tab:
                {
                    // Each modifier flag that matches sends its own action, and the key is marked
                    // handled only when at least one of them matches.
                    if (keyChordParts.HasFlag(KeyChordPartEnum.None))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.Tab);
                    }

                    if (keyChordParts.HasFlag(KeyChordPartEnum.Shift))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.ShiftTab);
                    }

                    if (keyChordParts.HasFlag(KeyChordPartEnum.Ctrl))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.CtrlTab);
                    }

                    break;
                }
                case Key.F4:
                    // Inside a literal token F4 sends its own action; elsewhere it is offered to
                    // AppendYellowKey like an unmatched key.
                    if (Vm.IsInLiteralToken)
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.ExcelF4Function);
                    }
                    else
                    {
                        AppendYellowKey(args);
                    }
                    break;
                case Key.F12:
                    // Only Shift+F12 cycles the display mode; plain F12 goes to AppendYellowKey.
                    if (KeyboardDeviceHelper.IsShift(args.KeyboardDevice))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.CycleDisplayMode);
                    }
                    else
                    {
                        AppendYellowKey(args);
                    }
                    break;
                case Key.OemComma:
                {
                    // Comma, '(' (Shift+9), ')' (Shift+0) and unshifted '=' become actions only
                    // when the caret is outside quotes and the matching SpecialKeysEnabled flag is
                    // set. Otherwise the character is typed into the box, so a comma typed inside
                    // a quoted string stays text.
                    if (!GetCursorIsInQuotes() && Vm.SpecialKeysEnabled.HasFlag(Common.Enumerations.SpecialKeysEnabledFlags.Comma))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.Comma);
                    }
                    break;
                }
                case Key.D9:
                {
                    if (!GetCursorIsInQuotes() && KeyboardDeviceHelper.IsShift(args.KeyboardDevice) && Vm.SpecialKeysEnabled.HasFlag(Common.Enumerations.SpecialKeysEnabledFlags.OpenParenthesis))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.OpenParenthesis);
                    }
                    break;
                }
                case Key.D0:
                {
                    if (!GetCursorIsInQuotes() && KeyboardDeviceHelper.IsShift(args.KeyboardDevice) && Vm.SpecialKeysEnabled.HasFlag(Common.Enumerations.SpecialKeysEnabledFlags.CloseParenthesis))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.CloseParenthesis);
                    }
                    break;
                }
                case Key.OemPlus:
                {
                    // The '=' test runs first, so Ctrl+= outside quotes with EqualSign enabled
                    // sends Equals; ToggleShowMore is sent only when that test fails and Ctrl is
                    // held.
                    if (!GetCursorIsInQuotes() && !KeyboardDeviceHelper.IsShift(args.KeyboardDevice) && Vm.SpecialKeysEnabled.HasFlag(Common.Enumerations.SpecialKeysEnabledFlags.EqualSign))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.Equals);
                    }
                    else if (KeyboardDeviceHelper.IsCtrl(args.KeyboardDevice))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.ToggleShowMore);
                    }
                    break;
                }
                case Key.Q:
                {
                    if (KeyboardDeviceHelper.IsCtrl(args.KeyboardDevice))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.ToggleQuote);
                    }
                    break;
                }
                case Key.OemMinus:
                {
                    if (KeyboardDeviceHelper.IsCtrl(args.KeyboardDevice))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.ToggleShowMore);
                    }
                    break;
                }
                case Key.T:
                {
                    // Ctrl+Shift+T appends a token and Ctrl+T inserts one; T without Ctrl is left
                    // unhandled.
                    if (KeyboardDeviceHelper.IsCtrl(args.KeyboardDevice))
                    {
                        if (KeyboardDeviceHelper.IsShift(args.KeyboardDevice))
                        {
                            args.Handled = true;
                            SendUserAction(UserActionEnum.AppendToken);
                        }
                        else
                        {
                            args.Handled = true;
                            SendUserAction(UserActionEnum.InsertToken);
                        }
                    }
                    break;
                }
                default:
                    // Any key not listed above may still be rewritten into text by
                    // AppendYellowKey.
                    AppendYellowKey(args);
                    break;
            }
        }

        private void AppendYellowKey(KeyEventArgs args)
        {
            // With Alt held WPF puts the real key in SystemKey, so that is the key passed to the
            // helper.
            var key = args.Key == Key.System ? args.SystemKey : args.Key; 
            // The helper decides from the key and the current text whether to produce newText;
            // only then is the key marked handled and the result applied through SetText.
            if (
                !Vm.IsYellowKeyProhibited && YellowKeyHelper.AppendYellowKey(key, _textBox.Text, out var newText))
            {
                args.Handled = true;
                SetText(newText);
                _lastKeyWasYellowKey = true;
            }
        }

        private void PreviewKeyDown(object sender, KeyEventArgs args)
        {
            _lastKeyWasYellowKey = false;

            // Runs in the tunneling phase, before the TextBox's own key handling, which would
            // otherwise use arrow and Delete keys for caret movement and editing.
            switch (args.Key)
            {
                // Up and Down are always taken over, while Left and Right are taken over only with
                // Ctrl, so plain arrows still move the caret.
                case Key.Up:
                    args.Handled = true;
                    SendUserAction(UserActionEnum.Up);
                    break;
                case Key.Down:
                    args.Handled = true;
                    SendUserAction(UserActionEnum.Down);
                    break;
                case Key.Right:
                    if (KeyboardDeviceHelper.IsCtrl(args.KeyboardDevice))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.CtrlRight);
                    }
                    break;
                case Key.Left:
                    if (KeyboardDeviceHelper.IsCtrl(args.KeyboardDevice))
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.CtrlLeft);
                    }
                    break;
                case Key.Delete:
                {
                    // Delete becomes an action only with no selection and the caret at the end,
                    // e.g. text "abc" with the caret at 3; anywhere else it deletes text as usual.
                    if (_textBox.SelectionLength == 0 && _textBox.SelectionStart == _textBox.Text.Length)
                    {
                        args.Handled = true;
                        SendUserAction(UserActionEnum.Delete);
                    }
                    break;
                }
            }
        }

        private void TextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            if (Vm != null)
            {
                // Both this handler's flag and the view model's InhibitTextChangedEvents must be
                // off for an edit to be recorded.
                if (!_localInhibitTextUpdates && !Vm.InhibitTextChangedEvents)
                {
                    // we keep track of the value in the textbox rather than using the Text value from the viewmodel because we also need the cursor position and test selection
                    if (_textBox.Text != _prevText)
                    {
                        // The state is recorded at once so SetText can tell an echo from new text,
                        // while the view model itself is told only when the timed action fires
                        // with this text.
                        Vm.TextBoxState.SetState(_textBox.Text, _textBox.SelectionStart, _textBox.SelectionLength);
                        _textChangedTimedAction.DoTimedAction(_textBox.Text);
                        _prevText = _textBox.Text;
                    }
                }
            }
            // Width is adjusted even for suppressed or repeated changes, so text set from the view
            // model also resizes the box.
            AdjustTextBoxWidth();
        }

        private void PreviewMouseDown(object caller, MouseButtonEventArgs mouseButtonEventArgs)
        {
            _rightButtonDown = mouseButtonEventArgs.RightButton == MouseButtonState.Pressed;
        }

        private void PreviewMouseUp(object target, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // The position is taken relative to the TextBox so the context menu can be placed
            // against it.
            Point pos = mouseButtonEventArgs.GetPosition(_textBox);
            // A right-button press turns the release into a handled RightClick action carrying the
            // box and the click position.
            if (_rightButtonDown && Vm != null)
            {
                mouseButtonEventArgs.Handled = true;
                var data = new UserActionData
                               {
                                   UserAction = UserActionEnum.RightClick,
                                   OriginatingToken = Vm,
                                   Freight = 
                                        new ShowTokenContextMenuEventFreight
                                               {
                                                   Element = _textBox,
                                                   ElementRelativePosition = pos
                                               }
                               };
                Vm.SendUserActionSynchronous(data);
            }
        }

        private void DelayedSendTextChanged(string text)
        {
            // The handler may have been detached before the delay ran out; in that case Vm is null
            // and nothing is sent.
            if (Vm != null)
            {
                var data = new UserActionData
                               {
                                   UserAction = UserActionEnum.TextChanged,
                                   OriginatingToken = Vm,
                                   Text = text
                               };
                Vm.SendUserActionSynchronous(data);
            }
        }

        private void SendUserAction(UserActionEnum userAction)
        {
            if (Vm != null)
            {
                // Stops the pending timed send, since this action already carries the box's
                // current text.
                _textChangedTimedAction.Stop();
                string text = _textBox.Text;
                var data = new UserActionData
                               {
                                   UserAction = userAction,
                                   OriginatingToken = Vm,
                                   Text = text
                               };
                Vm.SendUserActionSynchronous(data);
            }
        }

        private void AdjustTextBoxWidth()
        {
            // The attached WidthIncrement also works as an on/off switch: a value of 0 or less
            // leaves the width alone.
            double margin = TextBoxEventBehavior.GetWidthIncrement(_textBox);
            if (margin > 0.0)
            {
                double actualWidth = _textBox.ActualWidth;
                // Measures the text with the box's own font settings; trailing whitespace counts,
                // so typing spaces also widens the box.
                FormattedText formatted = new FormattedText(_textBox.Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(_textBox.FontFamily, _textBox.FontStyle, _textBox.FontWeight, _textBox.FontStretch), _textBox.FontSize, Brushes.Black);
                double formattedWidth = formatted.WidthIncludingTrailingWhitespace;
                double newWidth = (formattedWidth + margin + TEXT_WIDTH_MARGIN);
                // The box only grows. With increment 20 and measured text 100, an actual width of
                // 90 is below 105, so Width becomes 125; at 110 nothing changes, and shorter text
                // never shrinks the box.
                if (actualWidth < (formattedWidth + TEXT_WIDTH_MARGIN))
                {
                    _textBox.Width = newWidth;
                }
            }
        }

        private bool GetCursorIsInQuotes()
        {
            // SelectionStart serves as the caret index for the quote test.
            return _textBox.Text.IndexPositionIsInQuotes(_textBox.SelectionStart);
        }

        private void DebugAndLogInfo(string s)
        {
            if (Vm != null)
            {
                // Nothing is logged once Vm is null, since the logger comes from the view model.
                Vm.Logger.GetLogger(this).Info(s);
            }
        }

        private void DebugAndLogException(string s, Exception ex)
        {
            if (Vm != null)
            {
                Vm.Logger.GetLogger(this).ErrorException(s, ex);
            }
        }
    }
}
