// Stands in for Markout's text block of rendered inlines (Markout.Output.Inlines.Controls).
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Markout.Output.Inlines.Controls
{
    /// <summary>A TextBlock that shows InlineSource and follows it while it is an observable collection.</summary>
    public class InlinesTextBlock : TextBlock
    {
        public static readonly DependencyProperty InlineSourceProperty = DependencyProperty.Register(
            "InlineSource", typeof(IEnumerable<Inline>), typeof(InlinesTextBlock), new PropertyMetadata(null, OnInlineSourceChanged));

        public IEnumerable<Inline> InlineSource
        {
            get { return (IEnumerable<Inline>)GetValue(InlineSourceProperty); }
            set { SetValue(InlineSourceProperty, value); }
        }

        private static void OnInlineSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (InlinesTextBlock)d;
            if (e.OldValue is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= textBlock.OnSourceChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += textBlock.OnSourceChanged;
            }
            textBlock.Refill();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refill();
        }

        private void Refill()
        {
            Inlines.Clear();
            if (InlineSource != null)
            {
                Inlines.AddRange(InlineSource);
            }
        }
    }
}
