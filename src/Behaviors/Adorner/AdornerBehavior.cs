/*
 * Lets markup float any FrameworkElement above another element in the adorner layer. A change to
 * any of the five public attached properties goes through OnPropertyChanged. It runs Update at
 * once if the element is loaded, and otherwise waits for Loaded. Update keeps at most one
 * ContentAdorner per element, held in a private attached property, and replaces or removes it when
 * the content or visibility changes. The adorner measures its content without limits and arranges
 * it at the rectangle GetContentRect computes from the placement and the two offsets.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Talrotro.FunctionBuilder.UI.Behaviors.Adorner
{
    /// <summary>
    /// Attached properties that float AdornerContent in the adorner layer of the element they are
    /// set on while IsAdornerVisible is true, placed by AdornerPlacement and the two offsets.
    /// </summary>
    public static class AdornerBehavior
    {
        /// <summary>
        /// All five public properties share one change callback, so a change to any of them re-runs
        /// the whole update.
        /// </summary>
        public static readonly DependencyProperty AdornerContentProperty =
            DependencyProperty.RegisterAttached("AdornerContent", typeof(FrameworkElement), typeof(AdornerBehavior),
                new PropertyMetadata(null, OnPropertyChanged));

        public static readonly DependencyProperty IsAdornerVisibleProperty =
            DependencyProperty.RegisterAttached("IsAdornerVisible", typeof(bool), typeof(AdornerBehavior),
                new PropertyMetadata(false, OnPropertyChanged));

        public static readonly DependencyProperty AdornerPlacementProperty =
            DependencyProperty.RegisterAttached("AdornerPlacement", typeof(AdornerPlacementEnum), typeof(AdornerBehavior),
                new PropertyMetadata(AdornerPlacementEnum.Absolute, OnPropertyChanged));

        public static readonly DependencyProperty AdornerOffsetXProperty =
            DependencyProperty.RegisterAttached("AdornerOffsetX", typeof(double), typeof(AdornerBehavior),
                new PropertyMetadata(0.0, OnPropertyChanged));

        public static readonly DependencyProperty AdornerOffsetYProperty =
            DependencyProperty.RegisterAttached("AdornerOffsetY", typeof(double), typeof(AdornerBehavior),
                new PropertyMetadata(0.0, OnPropertyChanged));

        /// <summary>
        /// Private, so only Update reads and writes it; it holds the adorner that is currently in
        /// the layer, or null.
        /// </summary>
        private static readonly DependencyProperty ContentAdornerProperty =
            DependencyProperty.RegisterAttached("ContentAdorner", typeof(ContentAdorner), typeof(AdornerBehavior),
                new PropertyMetadata(null));

        public static FrameworkElement GetAdornerContent(UIElement element)
        {
            return (FrameworkElement)element.GetValue(AdornerContentProperty);
        }

        public static void SetAdornerContent(UIElement element, FrameworkElement value)
        {
            element.SetValue(AdornerContentProperty, value);
        }

        public static bool GetIsAdornerVisible(UIElement element)
        {
            return (bool)element.GetValue(IsAdornerVisibleProperty);
        }

        public static void SetIsAdornerVisible(UIElement element, bool value)
        {
            element.SetValue(IsAdornerVisibleProperty, value);
        }

        public static AdornerPlacementEnum GetAdornerPlacement(UIElement element)
        {
            return (AdornerPlacementEnum)element.GetValue(AdornerPlacementProperty);
        }

        public static void SetAdornerPlacement(UIElement element, AdornerPlacementEnum value)
        {
            element.SetValue(AdornerPlacementProperty, value);
        }

        public static double GetAdornerOffsetX(UIElement element)
        {
            return (double)element.GetValue(AdornerOffsetXProperty);
        }

        public static void SetAdornerOffsetX(UIElement element, double value)
        {
            element.SetValue(AdornerOffsetXProperty, value);
        }

        public static double GetAdornerOffsetY(UIElement element)
        {
            return (double)element.GetValue(AdornerOffsetYProperty);
        }

        public static void SetAdornerOffsetY(UIElement element, double value)
        {
            element.SetValue(AdornerOffsetYProperty, value);
        }

        /// <summary>
        /// Before the element is loaded it has no adorner layer, so the update waits for Loaded.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
            {
                // Update needs IsLoaded, Loaded and RenderSize, which UIElement lacks, so any
                // other target is rejected.
                throw new InvalidOperationException("An AdornerBehavior should be attached to a FrameworkElement");
            }

            // Unsubscribing first keeps several changes made before load from stacking several
            // Loaded handlers; removing a handler that was never added does nothing.
            element.Loaded -= OnLoaded;
            if (element.IsLoaded)
            {
                Update(element);
            }
            else
            {
                element.Loaded += OnLoaded;
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // One-shot: later Loaded events, such as after re-adding the element to a tree, do not
            // run Update unless a property changes again.
            element.Loaded -= OnLoaded;
            Update(element);
        }

        /// <summary>
        /// The adorner is dropped when hidden or when its content changes, and made again when shown.
        /// </summary>
        private static void Update(FrameworkElement element)
        {
            var adorner = (ContentAdorner)element.GetValue(ContentAdornerProperty);
            var content = GetAdornerContent(element);
            // Null when no adorner decorator encloses the element.
            var layer = AdornerLayer.GetAdornerLayer(element);
            // A stale adorner is one whose content was replaced or that is now hidden.
            if (adorner != null && (adorner.Content != content || !GetIsAdornerVisible(element)))
            {
                layer?.Remove(adorner);
                // Detaching the content as a visual child lets a new adorner adopt it, since a
                // visual can have only one parent.
                adorner.Release();
                element.ClearValue(ContentAdornerProperty);
                adorner = null;
            }

            // With no layer nothing is shown, and nothing retries until a property changes again.
            if (adorner == null && content != null && layer != null && GetIsAdornerVisible(element))
            {
                adorner = new ContentAdorner(element, content);
                layer.Add(adorner);
                element.SetValue(ContentAdornerProperty, adorner);
            }

            if (adorner != null)
            {
                // Runs even when the adorner is kept, so a new placement or offset takes effect
                // without recreating it.
                adorner.InvalidateMeasure();
                adorner.InvalidateArrange();
            }
        }

        /// <summary>
        /// Across covers the element; Inside keeps the content within it; Outside puts the content
        /// below it; Absolute puts the content at the offsets. Offsets are in the element's
        /// coordinates and add to every placement but Across.
        /// </summary>
        private static Rect GetContentRect(FrameworkElement element, Size size)
        {
            double x = GetAdornerOffsetX(element);
            double y = GetAdornerOffsetY(element);
            switch (GetAdornerPlacement(element))
            {
                case AdornerPlacementEnum.Across:
                    // Across ignores both offsets and the content's size and stretches the content
                    // over the element.
                    return new Rect(element.RenderSize);
                case AdornerPlacementEnum.Inside:
                    // Clamped so the content stays inside: for width 200, content 50 and offset
                    // 180, Min gives 150 and Max keeps 150. Content 250 wide gives Min -50, which
                    // Max raises to 0.
                    x = Math.Max(0.0, Math.Min(x, element.ActualWidth - size.Width));
                    y = Math.Max(0.0, Math.Min(y, element.ActualHeight - size.Height));
                    break;
                case AdornerPlacementEnum.Outside:
                    // Starts the content at the element's bottom edge plus the Y offset: height 30
                    // and offset 5 give 35. The X offset applies unchanged, and Absolute falls
                    // through with both offsets as they are.
                    y += element.ActualHeight;
                    break;
            }
            return new Rect(new Point(x, y), size);
        }

        private class ContentAdorner : System.Windows.Documents.Adorner
        {
            public ContentAdorner(FrameworkElement adornedElement, FrameworkElement content)
                : base(adornedElement)
            {
                Content = content;
                // Together with the two overrides below, this makes the content the adorner's
                // single visual child, so it renders and receives input.
                AddVisualChild(content);
            }

            public FrameworkElement Content { get; }

            /// <summary>
            /// Frees the content so that another adorner may show it.
            /// </summary>
            public void Release()
            {
                RemoveVisualChild(Content);
            }

            protected override int VisualChildrenCount
            {
                // Always one child, the content; GetVisualChild ignores the index.
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return Content;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                // Unlimited space gives the content's natural DesiredSize, which ArrangeOverride
                // passes to GetContentRect.
                Content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // The adorner itself is sized to the adorned element; the content may extend
                // beyond it.
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                Content.Arrange(GetContentRect((FrameworkElement)AdornedElement, Content.DesiredSize));
                return finalSize;
            }
        }
    }
}
