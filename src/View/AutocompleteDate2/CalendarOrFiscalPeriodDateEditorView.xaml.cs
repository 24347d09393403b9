/*
 * Code-behind that builds its XAML content and, once the view has loaded, moves keyboard focus to
 * Selection1.
 */
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.View.AutocompleteDate2 {
    public partial class CalendarOrFiscalPeriodDateEditorView {
        public CalendarOrFiscalPeriodDateEditorView() {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {
            Selection1.Focus();
        }
    }
}
