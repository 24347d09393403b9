/*
 * Translates mouse and keyboard input on a list of key/description items into user-action messages
 * sent through the view model's event aggregator. A double click on a selected item calls the view
 * model's DoSelect and then publishes an AutocompleteSelect action carrying the item's key. Tab,
 * Ctrl+Tab and Escape become Tab, CtrlTab and Escape actions. Selection changes only scroll the
 * new item into view. GetVm throws when the DataContext is not the expected view model, and each
 * handler catches exceptions, so without a view model the handlers simply do nothing.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for AutocompleteFunctionListView.xaml
    /// </summary>
    public partial class AutocompleteFunctionListView : UserControl
    {
        public AutocompleteFunctionListView()
        {
            InitializeComponent();
            // The key-up handler is attached on Loaded, while the list's double-click, selection
            // and key-down handlers come from the XAML.
            this.Loaded += this.OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Removing before adding keeps a single subscription if Loaded fires again after the
            // control is reloaded.
            this.KeyUp -= this.OnKeyUp;
            this.KeyUp += this.OnKeyUp;
        }


        private void ItemsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double click that the helper reports as outside the scrolled content is
                // ignored, so it never selects an item.
                if (ScrollBarHelper.IsDoubleClickOutsideOfScrolledContent(sender, e))
                {
                    return;
                }

                var itemsListView = sender as ListView;
                if (itemsListView != null && itemsListView.SelectedItems.Count > 0)
                {
                    // GetVm throws rather than returning null, so without a view model control
                    // ends in the catch block.
                    if (GetVm() != null
                        && itemsListView.SelectedItems[0] is KeyDescriptionTuple)
                    {
                        // Only the first selected item is used, even when several are selected.
                        KeyDescriptionTuple selection = (KeyDescriptionTuple)itemsListView.SelectedItems[0];
                        // DoSelect runs before the message is published, so any subscriber that
                        // reads the view model runs after DoSelect has returned.
                        GetVm()
                            .DoSelect(selection);
                        UserActionData selectionData = new UserActionData()
                        {
                            UserAction = UserActionEnum.AutocompleteSelect,
                            Text = selection.Key,
                            OriginatingToken = null
                        };
                        UserActionSender.SendUserAction(GetVm().EventAggregator, selectionData);
                    }
                }
            }
            catch (Exception e1)
            {
                // Keyboard events are very frequent and coming even when the form is not visible, 
                // so we should very cautiously consider throwing exceptions.
            }
        }

        private void ItemsListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var itemsListView = sender as ListView;
                if (itemsListView != null && e.AddedItems.Count > 0)
                {
                    KeyDescriptionTuple addedItem = e.AddedItems[0] as KeyDescriptionTuple;
                    // Because of the as-cast, the default comparison is a null check; the Contains
                    // check skips scrolling for an item that is not in the list's items.
                    if (addedItem != default(KeyDescriptionTuple) && itemsListView.Items.Contains(addedItem))
                    {
                        itemsListView.ScrollIntoView(addedItem);
                    }
                }
            }
            catch (Exception e1)
            {
                Debug.WriteLine("Error in ItemsListView_OnSelectionChanged");
                // Keyboard events are very frequent and coming even when the form is not visible, 
                // so we should very cautiously consider throwing exceptions.
            }
        }


        private void ItemsListView_OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            try
            {
                KeyChordPartEnum keyChordParts = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);
                // Ctrl is tested first, so Ctrl+Tab is always reported as CtrlTab and never also
                // as a plain Tab.
                if (keyEventArgs.Key == Key.Tab && GetVm() != null)
                {
                    if (keyChordParts.HasFlag(KeyChordPartEnum.Ctrl))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                            new UserActionData()
                            {
                                UserAction = UserActionEnum.CtrlTab,
                            });
                    } else if (keyChordParts.HasFlag(KeyChordPartEnum.None))
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                            new UserActionData()
                            {
                                UserAction = UserActionEnum.Tab,
                            });
                    }
                }

                return;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Error in ItemsListView_OnKeyDown.");
                // Keyboard events are very frequent and coming even when the form is not visible, 
                // so we should very cautiously consider throwing exceptions.
            }
        }


        private void OnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            try
            {
                KeyChordPartEnum keyChordParts = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);
                // Escape is taken on key up of the whole control and marked handled only when a
                // view model is present.
                if (keyEventArgs.Key == Key.Escape && keyChordParts.HasFlag(KeyChordPartEnum.None))
                {
                    if (GetVm() != null)
                    {
                        keyEventArgs.Handled = true;
                        UserActionSender.SendUserAction(GetVm().EventAggregator,
                            new UserActionData()
                            {
                                UserAction = UserActionEnum.Escape,
                            });
                    }
                }

                return;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Error in OnKeyUp.");
                // Keyboard events are very frequent and coming even when the form is not visible, 
                // so we should very cautiously consider throwing exceptions.
            }
        }

        /// <summary>
        /// Throws instead of returning null; the callers' null checks are therefore never false,
        /// and the exception is caught by each handler.
        /// </summary>
        private AutocompleteFunctionListViewModel GetVm()
        {
            AutocompleteFunctionListViewModel avm = this.DataContext as AutocompleteFunctionListViewModel;
            if (avm != null)
            {
                return avm;
            }

            throw new ApplicationException(
                "Can't get View Model in AutocompleteFunctionListView");
        }
    }
}
