/*
 * Code-behind for a window editor view that focuses WindowNumberField's text box on load and turns
 * unhandled Escape and Return key-ups into UserActionEvent publications on the view model's event
 * aggregator. Escape is published as the Escape action and Return as the Tab action. The key-up
 * handler is attached only after a 100 ms delay, and removing it before adding it means repeated
 * loads never leave it attached twice.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2;

namespace Talrotro.FunctionBuilder.UI.View.AutocompleteDate2 {
    public partial class BqrWindowEditorView {
        public BqrWindowEditorView() {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {
            WindowNumberField.TextBox.Focus();

            // One-shot timer: the tick stops itself after attaching the handler.
            new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100),
                                                          System.Windows.Threading.DispatcherPriority.Normal, (s, dte) => {
                KeyUp -= this.OnKeyUp;
                KeyUp += this.OnKeyUp;
                ((System.Windows.Threading.DispatcherTimer)s).Stop();
            }, System.Windows.Threading.Dispatcher.CurrentDispatcher).Start();
        }

        private void OnKeyUp(object sender, KeyEventArgs keyEventArgs) {
            if (keyEventArgs.Key == Key.Escape) {
                // Key-ups already marked handled publish nothing.
                if (!keyEventArgs.Handled) {
                    keyEventArgs.Handled = true;
                    GetVm().EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData() {
                        UserAction = UserActionEnum.Escape
                    });
                }
            }
            else if (keyEventArgs.Key == Key.Return) {
                if (!keyEventArgs.Handled) {
                    keyEventArgs.Handled = true;
                    GetVm().EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData() {
                        UserAction = UserActionEnum.Tab
                    });
                }
            }
        }

        private BqrWindowEditorViewModel GetVm() {
            var vm = DataContext as BqrWindowEditorViewModel;
            if (vm != null) {
                return vm;
            }
            // Because GetVm throws when DataContext is not a BqrWindowEditorViewModel, such a
            // key-up raises ApplicationException instead of being ignored.
            throw new ApplicationException("Can't get View Model in BqrWindowEditorView");
        }
    }
}
