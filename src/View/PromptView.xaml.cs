/*
 * Renders a sequence of TextRun chunks into PromptTextBlock through TextBlockInlinesHelper.
 * Setting PromptTextRuns redraws the text at once. When the value is an ObservableCollection, the
 * view also redraws on each later change to it, moving the work onto the UI thread when needed.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.Common.Text;
using Talrotro.FunctionBuilder.UI.Helpers;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Interaction logic for PromptView.xaml
    /// </summary>
    public partial class PromptView : UserControl
    {
        /// <summary>
        /// Property-changed callback: null clears the text by passing an empty array, and any other
        /// value is rendered once immediately after any change hook is attached.
        /// </summary>
        public static readonly DependencyProperty PromptTextRunsProperty =
            DependencyProperty.Register("PromptTextRuns", typeof(IEnumerable<TextRun>),
                typeof(PromptView), new PropertyMetadata(null, (d, args) =>
                {
                    PromptView view = d as PromptView;
                    if (view != null)
                    {
                        if (args.NewValue == null)
                        {
                            TextBlockInlinesHelper.SetTextFromChunks(view.PromptTextBlock, new TextRun[] { });
                        }
                        else
                        {
                            // Check if the value is the collection: attach to its events to get notified about modifications.
                            var collection = args.NewValue as ObservableCollection<TextRun>;
                            // Only an ObservableCollection<TextRun> gets live updates; any other
                            // IEnumerable<TextRun> is rendered once, and later changes to it are
                            // not seen.
                            if (collection != null)
                            {
                                // Subscribe to the collection change events
                                collection.CollectionChanged += (sender, eventArgs) =>
                                {
                                    // CollectionChanged may be raised off the UI thread, and
                                    // PromptTextBlock may only be touched on its dispatcher's
                                    // thread. Off-thread changes therefore go through a blocking
                                    // Invoke, which waits for the redraw. Each change re-renders
                                    // the whole collection passed as sender, not just the changed
                                    // items.
                                    if (view.Dispatcher.CheckAccess())
                                    {
                                        TextBlockInlinesHelper.SetTextFromChunks(view.PromptTextBlock, sender as IEnumerable<TextRun>);
                                    }
                                    else
                                    {
                                        view.Dispatcher.Invoke(() =>
                                        {
                                            TextBlockInlinesHelper.SetTextFromChunks(view.PromptTextBlock, sender as IEnumerable<TextRun>);
                                        });
                                    }
                                };
                            }

                            // Update text initially
                            TextBlockInlinesHelper.SetTextFromChunks(view.PromptTextBlock, args.NewValue as IEnumerable<TextRun>);
                        }
                    }
                }));

        public PromptView()
        {
            InitializeComponent();
        }

        public IEnumerable<TextRun> PromptTextRuns
        {
            get { return (IEnumerable<TextRun>)GetValue(PromptTextRunsProperty); }
            set { SetValue(PromptTextRunsProperty, value); }
        }
    }
}
