/*
 * Code-behind whose only work is building the view's XAML-defined content.
 */
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.View.AutocompleteDate2 {
    public partial class CalendarOrFiscalPeriodView {
        public CalendarOrFiscalPeriodView() {
            InitializeComponent();
        }
    }
}
