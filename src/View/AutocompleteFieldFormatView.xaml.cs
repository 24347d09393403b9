/*
 * Turns Ctrl+Tab, Escape and Enter key presses into user-action messages published through the
 * view model's event aggregator, and moves keyboard focus when the view model raises its
 * seize-focus event. Key handlers are attached on Loaded. The seize-focus subscription is made 100
 * ms after load by a one-shot timer, and only if the DataContext is the expected view model by
 * then. Each handler first checks for that view model and does nothing without it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for AutocompleteFieldFormatView.xaml
    /// </summary>
    public partial class AutocompleteFieldFormatView : UserControl
    {
        public AutocompleteFieldFormatView()
        {
            InitializeComponent();
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Subscribe to the Ctrl-Tab key because WPF tries to handle it as a navigation shortcut
        /// without really sending key down/key up events on the KeyboardDevice.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Removing before adding keeps exactly one subscription when Loaded fires more than
            // once, for example after the control is unloaded and shown again.
            PreviewKeyDown -= OnPreviewKeyDown;
            PreviewKeyDown += OnPreviewKeyDown;
            KeyUp -= OnKeyUp;
            KeyUp += OnKeyUp;
            // The first tick stops the timer, so the body runs once per load; if the view model is
            // not yet set at that moment, this load makes no seize-focus subscription.
            DispatcherTimer dispatcherTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100),
                DispatcherPriority.Normal,
                (s, e) =>
                {
                    ((DispatcherTimer) s).Stop();
                    if (GetVm() != null)
                    {
                        // Same remove-then-add pattern, so repeated loads never stack duplicate
                        // focus handlers on the view model event.
                        GetVm().SeizeFocusEvent -=
                            this.OnSeizeFocusEvent;
                        GetVm().SeizeFocusEvent +=
                            this.OnSeizeFocusEvent;
                    }
                }, Dispatcher.CurrentDispatcher);
            dispatcherTimer.Start();
        }


        private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            try
            {
                if (GetVm() != null)
                {
                    KeyChordPartEnum keyChordParts = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);
                    // Ctrl+Tab is caught in the tunnelling preview phase and marked handled, so
                    // WPF does not also treat it as a focus navigation shortcut.
                    if (keyEventArgs.Key == Key.Tab && keyChordParts.HasFlag(KeyChordPartEnum.Ctrl))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                            new UserActionData()
                            {
                                UserAction = UserActionEnum.CtrlTab,
                            });
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            try
            {
                if (GetVm() != null)
                {
                    KeyChordPartEnum keyChordParts = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);
                    // Escape and Enter are reported on key up rather than key down, and marked
                    // handled so they go no further.
                    if (keyEventArgs.Key == Key.Escape && keyChordParts.HasFlag(KeyChordPartEnum.None))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                            new UserActionData()
                            {
                                UserAction = UserActionEnum.Escape,
                            });
                    }
                    else if (keyEventArgs.Key == Key.Enter && keyChordParts.HasFlag(KeyChordPartEnum.None))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                            new UserActionData()
                            {
                                UserAction = UserActionEnum.Enter,
                            });
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// The VM mediated shutdown of the editbox evokes this event, and seize focus. This will normally
        /// give focus to the FormatTextBox, but when the LO text is empty it will move the focus to the Category ListBox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnSeizeFocusEvent(object sender, EventArgs eventArgs)
        {
            if (GetVm() != null)
            {
                GetVm().Logger.GetLogger(this)
                    .Info("AutocompleteFieldFormatView Seize Focus");
                // A format string that is null, empty or only whitespace sends focus to the
                // categories list; any other text focuses the format text box.
                if (!string.IsNullOrWhiteSpace(GetVm().FormatString))
                {
                    this.FormatTextBox.Focus();
                }
                else
                {
                    this.CategoriesListBox.Focus();
                }
            }
        }


        /// <summary>
        /// Returns null instead of throwing when the DataContext is missing or of another type,
        /// which is why every caller tests the result first.
        /// </summary>
        private AutocompleteFieldFormatViewModel GetVm()
        {
            return DataContext as AutocompleteFieldFormatViewModel;
        }
    }
}
