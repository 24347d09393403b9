/*
 * Code-behind for an autocomplete view that turns key presses into user actions sent through the
 * view model's event aggregator. Once the control is loaded, it listens for KeyUp to send Escape.
 * The list's KeyDown handler sends Tab and Ctrl+Tab, and it consumes Ctrl with plus or minus.
 * Every handler reaches the view model through GetVm, which throws when the DataContext is not an
 * AutocompleteDerivativeIdentifierViewModel. Each key handler catches all exceptions, so a missing
 * view model leaves the key unhandled instead of failing.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    public partial class AutocompleteDerivativeIdentifierView 
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AutocompleteDerivativeIdentifierView()
        {
            InitializeComponent();

            // KeyUp is wired on load rather than here, so the handler is attached only once the
            // control is in the visual tree.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Do an action when the user control is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            // Loaded can fire more than once, for example after the control is re-parented, so
            // removing the handler first keeps it attached exactly once.
            KeyUp -= OnKeyUp;
            KeyUp += OnKeyUp;
        }
        
        private void ItemsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void ItemsListView_OnSelectionChanged(object sender,
                                                      SelectionChangedEventArgs e)

        {
            try
            {
                var lv = sender as ListView;
                if (lv != null)
                {
                    if (e.AddedItems.Count > 0)
                    {
                        var selectedKeyDescriptionTuple = e.AddedItems[0] as KeyDescriptionTupleViewModel;
                        var contains = lv.Items.Contains(selectedKeyDescriptionTuple);
                        if (selectedKeyDescriptionTuple != null && contains)
                        {
                            var contains2 = lv.Items.Contains(selectedKeyDescriptionTuple);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ItemsListView_OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            try
            {
                // GetVm throws rather than returning null when the DataContext is wrong, so that
                // case lands in the catch below and the key is not marked handled.
                if (GetVm() != null)
                {
                    var keysFlags = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);

                    // Ctrl+Tab is tested before plain Tab, so a Tab pressed with Ctrl never
                    // reaches the plain Tab branch.
                    if (keyEventArgs.Key == Key.Tab && keysFlags.HasFlag(KeyChordPartEnum.Ctrl))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                                                        new UserActionData
                                                        {
                                                            UserAction = UserActionEnum.CtrlTab
                                                        });
                    }
                    else if (keyEventArgs.Key == Key.Tab && keysFlags.HasFlag(KeyChordPartEnum.None))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                                                        new UserActionData
                                                            {
                                                                UserAction = UserActionEnum.Tab
                                                            });
                    }
                    else if ((keyEventArgs.Key == Key.OemPlus || keyEventArgs.Key == Key.OemMinus) &&
                             keysFlags.HasFlag(KeyChordPartEnum.Ctrl))
                    {
                        // Marking Ctrl with plus or minus as handled stops the list from
                        // processing those chords, and no user action is sent for them.
                        keyEventArgs.Handled = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            try
            {
                var keysFlags = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);
                // GetVm is evaluated last in this condition, so the view model is only looked up
                // for an unmodified Escape.
                if (keyEventArgs.Key == Key.Escape && keysFlags.HasFlag(KeyChordPartEnum.None) && GetVm() != null)
                {
                    keyEventArgs.Handled = true;
                    UserActionSender.SendUserAction(GetVm().EventAggregator,
                                                    new UserActionData
                                                        {
                                                            UserAction = UserActionEnum.Escape
                                                        });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This returns the DataContext cast to the view model type, and it throws
        /// ApplicationException when the DataContext is null or of another type; callers rely on
        /// their try/catch to absorb that.
        /// </summary>
        private AutocompleteDerivativeIdentifierViewModel GetVm()
        {
            if (DataContext is AutocompleteDerivativeIdentifierViewModel viewModel)
            {
                return viewModel;
            }

            throw new ApplicationException("Can't get View Model in AutocompleteDerivativeIdentifierView");
        }
    }
}
