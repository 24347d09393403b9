/*
 * Hosts a FrameworkElement as the single visual and logical child of a WPF adorner over another
 * element, so it is drawn in the adorned element's adorner layer. Show adds the adorner to that
 * layer and may start a one-shot timer that calls Hide after HideAfterDelay; Hide stops the timer
 * and removes the adorner, and _isShowing turns repeated Show or Hide calls into no-ops. On each
 * arrange the adorning element keeps its desired size and is placed by RelativePositioning plus
 * Offset relative to the adorned element. A SizeChanged subscription re-measures when the adorned
 * element resizes, and Dispose removes that subscription, hides, and releases both elements.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Talrotro.FunctionBuilder.UI.View.Adorners {
    public class FrameworkElementAdorner : Adorner, IDisposable {
        private FrameworkElement _adornedElement;
        private FrameworkElement _adorningElement;
        private Boolean _isShowing;
        private Boolean _isDisposed;
        private DispatcherTimer _hideTimer;
        /// <summary>
        /// Guards Show and Hide so the _isShowing check and the layer add or remove happen
        /// together.
        /// </summary>
        private readonly Object _syncObject = new Object();

        public FrameworkElementAdorner(FrameworkElement adorningElement, FrameworkElement adornedElement)
            : base(adornedElement) {
            _adorningElement = adorningElement;
            _adornedElement = adornedElement;

            AttachEvents();
            // Both registrations are undone in Detach.
            AddLogicalChild(_adorningElement);
            AddVisualChild(_adorningElement);
        }

        public FrameworkElement AdorningElement {
            get {
                return _adorningElement;
            }
        }
        public Vector Offset { get; set; }
        public RelativePositioningEnum RelativePositioning { get; set; }
        public TimeSpan? HideAfterDelay { get; set; }

        public void Show(bool isHitTestVisible) {
            lock (_syncObject) {
                if (!_isShowing) {
                    IsHitTestVisible = isHitTestVisible;
                    // When the adorned element has no adorner layer, GetAdornerLayer throws
                    // ApplicationException out of Show.
                    AdornerLayer adornerLayer = GetAdornerLayer();
                    if (adornerLayer != null) {
                        
                        adornerLayer.Add(this);
                        if (HideAfterDelay.HasValue) {
                            // The tick stops its own timer before hiding, and Hide also stops it,
                            // so an early Hide keeps it from firing later.
                            _hideTimer = new DispatcherTimer(HideAfterDelay.Value, DispatcherPriority.Normal, (s, e) => {
                                ((DispatcherTimer)s).Stop();
                                Hide();
                            }, Dispatcher.CurrentDispatcher);
                            _hideTimer.Start();
                        }

                        // _isShowing is set only once the adorner is in a layer.
                        _isShowing = true;
                    }
                }
            }
        }

        public void Hide() {
            lock (_syncObject) {
                if (_isShowing) {
                    if (_hideTimer != null) {
                        _hideTimer.Stop();
                    }
                    // Hide looks the layer up directly rather than through GetAdornerLayer, so a
                    // missing layer is skipped instead of throwing.
                    var adornerLayer = AdornerLayer.GetAdornerLayer(_adornedElement);
                    if (adornerLayer != null) {
                        adornerLayer.Remove(this);
                    }
                    _isShowing = false;
                }
            }
        }

        public AdornerLayer GetAdornerLayer() {
            var adornerLayer = AdornerLayer.GetAdornerLayer(_adornedElement);
            if (adornerLayer == null) {
                throw new ApplicationException("The Adorned element does not have an adorner layer.");
            }
            return adornerLayer;
        }

        /// <summary>
        /// The adorner asks for exactly the adorning element's desired size under the given
        /// constraint.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            _adorningElement.Measure(constraint);
            return _adorningElement.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            // The child keeps its desired size and only its position comes from SetPosition, while
            // the adorner itself reports the full finalSize.
            var rect = new Rect(0.0d, 0.0d, _adorningElement.DesiredSize.Width, _adorningElement.DesiredSize.Height);
            rect = SetPosition(rect);
            _adorningElement.Arrange(rect);
            return finalSize;
        }

        protected override int VisualChildrenCount {
            get {
                return 1;
            }
        }

        protected override Visual GetVisualChild(int index) {
            return _adorningElement;
        }

        protected override IEnumerator LogicalChildren {
            get {
                return (new ArrayList() {_adorningElement}).GetEnumerator();
            }
        }

        private void AttachEvents() {
            _adornedElement.SizeChanged += AdornedElementOnSizeChanged;
        }

        private void DetachEvents() {
            _adornedElement.SizeChanged -= AdornedElementOnSizeChanged;
        }

        private void Detach() {
            DetachEvents();

            Hide();
            RemoveLogicalChild(_adorningElement);
            RemoveVisualChild(_adorningElement);
        }

        /// <summary>
        /// Re-measuring leads to a new arrange, so the placement follows the adorned element's new
        /// width and height.
        /// </summary>
        private void AdornedElementOnSizeChanged(Object sender, SizeChangedEventArgs sizeChangedEventArgs) {
            InvalidateMeasure();
        }

        private void OnDoHide(Object sender, EventArgs eventArgs) {
            Hide();
        }

        /// <summary>
        /// DynamicTop uses TopRight when the adorning element placed there ends inside the window
        /// root, otherwise CenterTop. For example, a root 800 wide, an adorned element at x 400 and
        /// 100 wide, and an element 300 wide give TopRight.
        /// </summary>
        private Rect SetPosition(Rect rect) {
            if (RelativePositioning == RelativePositioningEnum.DynamicTop) {
                // With no presentation source, or a root that is not a UIElement, DynamicTop falls
                // through to the static overload, which treats it like TopRight.
                var pSource = PresentationSource.FromVisual(_adornedElement);
                if (pSource != null) {
                    var uie = pSource.RootVisual as UIElement;
                    if (uie != null) {
                        var parentSize = uie.RenderSize;
                        var position = _adornedElement.TranslatePoint(new Point(0, 0), uie);
                        // The test is strict and includes Offset.X: with a root 900 wide, the
                        // adorned element at x 400 and 100 wide, Offset.X 10 and an adorning
                        // element 300 wide, 900 > 810 gives TopRight, while an element ending
                        // exactly at the root's right edge gets CenterTop.
                        if (parentSize.Width > position.X + _adornedElement.ActualWidth + Offset.X + rect.Width) {
                            return SetPosition(rect, _adornedElement, RelativePositioningEnum.TopRight, Offset);
                        }
                        else {
                            return SetPosition(rect, _adornedElement, RelativePositioningEnum.CenterTop, Offset);
                        }
                    }
                }
            }
            return SetPosition(rect, _adornedElement, RelativePositioning, Offset);
        }

        private static Rect SetPosition(Rect rect, FrameworkElement adornedElement, RelativePositioningEnum relativePositioning, Vector offset) {
            // The incoming X and Y are reset so the result depends only on size, placement and
            // offset.
            rect.X = 0.0d;
            rect.Y = 0.0d;

            // Vertical moves use the adorned element's height, not the adorning element's; for
            // example, an adorned element 100 by 20 with CenterTop and a 60-wide adorning element
            // gives (20, -20) before Offset is added, and any value not listed here leaves a zero
            // vector so only Offset applies.
            Vector vector = new Vector();
            switch (relativePositioning) {
            case RelativePositioningEnum.TopLeft:
                vector = new Vector(0.0d, adornedElement.ActualHeight * -1.0d);
                break;
            case RelativePositioningEnum.Center:
                vector = new Vector((adornedElement.ActualWidth - rect.Width) / 2.0d, (adornedElement.ActualHeight - rect.Height) / 2.0d);
                break;
            case RelativePositioningEnum.CenterTop:
                vector = new Vector((adornedElement.ActualWidth - rect.Width) / 2.0d, adornedElement.ActualHeight * -1.0d);
                break;
            case RelativePositioningEnum.TopRight:
            case RelativePositioningEnum.DynamicTop:
                vector = new Vector(adornedElement.ActualWidth, adornedElement.ActualHeight * -1.0d);
                break;
            case RelativePositioningEnum.BottomLeft:
                vector = new Vector(0.0d, 0.0d);
                break;
            case RelativePositioningEnum.BottomRight:
                vector = new Vector(adornedElement.ActualWidth, 0.0d);
                break;
            }
            vector += offset;
            rect.Offset(vector);

            return rect;
        }

        #region IDisposable Members

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// The same cleanup runs whatever isDisposing is, and _isDisposed makes repeat calls do
        /// nothing.
        /// </summary>
        public void Dispose(Boolean isDisposing) {
            if (!_isDisposed) {
                // Detach has to run before the fields are cleared because it uses both elements.
                Detach();

                _adornedElement = null;
                _adorningElement = null;

                _isDisposed = true;
            }
        }

        #endregion
    }
}
