/*
 * Forwards the calendar's selected date to the view model's DateSelectedCommand. The view model is
 * read from the DataContext each time, and any other DataContext type is reported as an error
 * instead of being ignored.
 */
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for AutocompleteDateView.xaml
    /// </summary>
    public partial class AutocompleteDateView : UserControl
    {
        public AutocompleteDateView()
        {
            InitializeComponent();
        }

        private void Calendar_OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedDate is a nullable DateTime, so a cleared selection passes null to the
            // command.
            Vm.DateSelectedCommand.Execute(this.Calendar.SelectedDate);
        }

        private AutocompleteDateViewModel Vm
        {
            get
            {
                AutocompleteDateViewModel dvm = this.DataContext as AutocompleteDateViewModel;
                // Covers both a null DataContext and one of another type.
                if (dvm == null)
                {
                    throw new System.InvalidOperationException(
                        "The DataContext of the AutocompleteDateView should be an AutocompleteDateViewModel instance");
                }

                return dvm;
            }
        }
    }
}
