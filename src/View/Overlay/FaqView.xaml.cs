using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ViewModel.Overlay;
using System.Linq;
using Talrotro.FunctionBuilder.UI.Helpers;

namespace Talrotro.FunctionBuilder.UI.View.Overlay
{
    /// <summary>
    /// Interaction logic for FaqView.xaml
    /// </summary>
    public partial class FaqView : UserControl
    {
        /// <summary>
        /// Loaded can fire again each time the view re-enters the tree; this flag keeps the
        /// subscription to one.
        /// </summary>
        private bool _isInitialized = false;

        public FaqView()
        {
            InitializeComponent();

            // Add the FaqView.FaqEntryExpanded event handler delayed until the FaqViewModel is loaded.
            Loaded += (sender, args) =>
            {
                if (_isInitialized) return;
                var viewModel = GetVm();
                // Without a FaqViewModel yet, nothing is subscribed and a later Loaded tries
                // again.
                if (viewModel != null)
                {
                    _isInitialized = true;
                    viewModel.EventAggregator
                        .GetEvent<FaqEntryExpandedEvent>()
                        .Subscribe(FaqEntryExpanded);
                }
            };
        }

        /// <summary>
        /// We need to wait until after the LayoutUpdated is done so that 
        /// the RenderSize and RenderTransform will be available.  
        /// 
        /// This DispatcherTimer has a delay of 100 milliseconds so that 
        /// the Expander has time to expand and render the text on the card before 
        /// attempting to scroll.
        /// </summary>
        /// <param name="faqEntryViewModel"></param>
        private void FaqEntryExpanded( FaqEntryViewModel faqEntryViewModel )
        {
            // One-shot timer: it stops itself on its first tick. Each expansion starts its own
            // timer.
            DispatcherTimer timer = new DispatcherTimer(
                TimeSpan.FromMilliseconds(100),
                DispatcherPriority.Normal,
                (s, dte) =>
                {
                    ( (DispatcherTimer) s ).Stop();
                    FaqEntryExpandedDelayed( faqEntryViewModel );
                },
                Dispatcher.CurrentDispatcher );
            timer.Start();
        }

        /// <summary>
        /// Walk the visual tree of this view and find the card
        /// for this faqEntryViewModel.
        /// 
        /// Then call MakeVisible on the ScrollViewer controlling the list of
        /// the FAQ groups so that the card is brought into view.
        /// </summary>
        /// <param name="faqEntryViewModel"></param>
        private void FaqEntryExpandedDelayed( FaqEntryViewModel faqEntryViewModel )
        {
            VisualTreeSearcher.VisitVisualTree(this, dependencyObject =>
            {
                var frameworkElement = dependencyObject as FrameworkElement;
                // Returning true moves the walk on to the next element.
                if ( frameworkElement == null ) return true;

                var matchingFaqEntryViewModel = frameworkElement.DataContext as FaqEntryViewModel;
                // Reference comparison: only the element bound to this exact entry instance
                // matches.
                if (faqEntryViewModel != matchingFaqEntryViewModel) return true;

                // We need the visual tree from the top of the list of the cards, in this case the ItemsControl so that
                // we can interrogate each of the cards to find the particular card corresponding to the desired
                // FaqEntryViewModel
                ItemsControl itemsControl =
                    VisualTreeSearcher.FindVisualParentOfType<ItemsControl>( frameworkElement );
                // Without an ItemsControl ancestor the search ends and nothing scrolls.
                if ( itemsControl == null ) return false;

                // Card bounds in ItemsControl coordinates. Example: a 300x80 card placed 400 down
                // gives (0, 400, 300, 80).
                GeneralTransform transformToItemsControl = frameworkElement.TransformToAncestor( itemsControl );
                Rect rectangle =
                    transformToItemsControl.TransformBounds(
                        new Rect( new Point( 0, 0 ), frameworkElement.RenderSize ) );

                // Only the first IScrollInfo found under the list receives the request.
                VisualTreeSearcher.VisitVisualTree(FaqGroupsListView,
                    dependencyObject2 =>
                    {
                        var scrollInfo = dependencyObject2 as IScrollInfo;
                        if ( scrollInfo == null ) return true;
                        
                        // This method is available on the ScrollViewer's IScrollInfo interface
                        scrollInfo.MakeVisible( itemsControl, rectangle );

                        return false;
                    } );

                return false;
            } );
        }

        public FaqViewModel GetVm()
        {
            return DataContext as FaqViewModel;
        }

        private void FaqGroupsListView_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls a fixed 10 pixels whatever the wheel's size. A positive delta (such as 120)
            // scrolls up. Any other delta scrolls down.
            int adjustedDelta = 10 * (e.Delta > 0 ? -1 : 1);

            // Expects the template's first child to be a Border wrapping the ScrollViewer.
            // Otherwise the event is left for default handling.
            Border border = VisualTreeHelper.GetChild(FaqGroupsListView, 0) as Border;
            if (border != null)
            {
                ScrollViewer scrollViewer = border.Child as ScrollViewer;
                // Without a visible vertical scrollbar the event passes through unhandled.
                if (scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.ContentVerticalOffset + adjustedDelta);
                    e.Handled = true;
                }
            }
        }

    }
}
