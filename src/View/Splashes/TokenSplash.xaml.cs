/*
 * Draws a splash made of a Rectangle around a TextBlock, with a Handle shape placed at the
 * rectangle's bottom edge as its tail. Each dependency property's change callback pushes the new
 * value into those XAML parts, so brushes, text and animation duration reach the visuals only when
 * a value is set. Setting Text or Inlines fills the TextBlock, then resizes the rectangle, moves
 * the Handle and resizes the control to fit the measured text. A mouse-up anywhere on it is
 * consumed and asks the SplashViewModel in DataContext to hide the splash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Talrotro.FunctionBuilder.UI.ViewModel.Splashes;

namespace Talrotro.FunctionBuilder.UI.View.Splashes
{
    /// <summary>
    /// Interaction logic for Tokensplash.xaml
    /// </summary>
    public partial class TokenSplash : UserControl
    {
        /// <summary>
        /// Negative, so AdjustToTextSize sets the Handle's top 6 pixels above the rectangle's
        /// bottom edge rather than below it.
        /// </summary>
        private const double HandleYOffset = -6;
        //The amount of surrounding space around the text in pixels
        private const double TextMargin = 4;
        /// <summary>
        /// Margin on both sides, 4 + 4 = 8; applied once to pad the text into the rectangle and
        /// again to pad the rectangle into the control.
        /// </summary>
        private const double WidthAdjustment = TextMargin * 2;
        private const double HeightAdjustment = TextMargin * 2;
        /// <summary>
        /// Only None is acted on: AdjustTail hides the Handle for None and shows it for every other
        /// value, without moving it by direction.
        /// </summary>
        public enum TailPositionEnum
        {
            None,
            Left,
            TopLeft,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft
        };
        /// <summary>
        /// The black default never runs the callback, so the TextBlock keeps its XAML foreground
        /// until Foreground is set; values that are not a Brush, such as null, are ignored.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            "Foreground",
            typeof(Brush),
            typeof(TokenSplash),
            new PropertyMetadata(new SolidColorBrush(Colors.Black), (s, e) =>
            {
                if (s is TokenSplash && e.NewValue is Brush)
                {
                    ((TokenSplash)s).TextBlock.Foreground = (Brush)e.NewValue;
                }
            }));
        /// <summary>
        /// Fills both the Rectangle and the Handle so the tail matches the body; the white default
        /// is not pushed to them, only values that are set later.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
            "Background",
            typeof(Brush),
            typeof(TokenSplash),
            new PropertyMetadata(new SolidColorBrush(Colors.White), (s, e) =>
            {
                var tokenSplash = s as TokenSplash;
                var brush = e.NewValue as Brush;
                if (tokenSplash != null && brush != null)
                {
                    tokenSplash.Rectangle.Fill = brush;
                    tokenSplash.Handle.Fill = brush;
                }
            }));
        /// <summary>
        /// A null value is ignored, so setting Text back to null leaves the last string shown;
        /// otherwise the TextBlock is filled and the layout resized.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(String),
            typeof(TokenSplash),
            new PropertyMetadata(null, (s, e) =>
            {
                var tokenSplash = s as TokenSplash;
                var text = e.NewValue as String;
                if (tokenSplash != null && text != null)
                {
                    tokenSplash.TextBlock.Text = text;
                    tokenSplash.AdjustToTextSize();
                }
            }));
        /// <summary>
        /// Replaces the TextBlock's inlines with a snapshot taken by ToList; since setting Text
        /// also replaces the content, whichever of Text or Inlines is set last is what shows.
        /// </summary>
        public static readonly DependencyProperty InlinesProperty = DependencyProperty.Register(
            "Inlines",
            typeof(IEnumerable<Inline>),
            typeof(TokenSplash),
            new PropertyMetadata(null, (s, e) =>
            {
                var tokenSplash = s as TokenSplash;
                var inlines = e.NewValue as IEnumerable<Inline>;
                if (tokenSplash != null && inlines != null)
                {
                    tokenSplash.TextBlock.Inlines.Clear();
                    inlines.ToList().ForEach(tokenSplash.TextBlock.Inlines.Add);
                    tokenSplash.AdjustToTextSize();
                }
            }));
        /// <summary>
        /// The BottomLeft default does not invoke the callback, so the Handle keeps its XAML
        /// visibility until TailPosition is first set.
        /// </summary>
        public static readonly DependencyProperty TailPositionProperty = DependencyProperty.Register(
            "TailPosition",
            typeof(TailPositionEnum),
            typeof(TokenSplash),
            new PropertyMetadata(TailPositionEnum.BottomLeft, 
                (s, e) => ((TokenSplash)s).AdjustTail((TailPositionEnum)e.NewValue)));
        /// <summary>
        /// Writes into the XAML OpacityAnimation; the default is a zero TimeSpan, and a value that
        /// is not a TimeSpan leaves the animation untouched.
        /// </summary>
        public static readonly DependencyProperty OpacityAnimationDurationProperty = DependencyProperty.Register(
            "OpacityAnimationDuration",
            typeof(TimeSpan),
            typeof(TokenSplash),
            new PropertyMetadata(new TimeSpan(), (s, e) =>
            {
                var tokenSplash = s as TokenSplash;
                if (tokenSplash != null && e.NewValue is TimeSpan)
                    tokenSplash.OpacityAnimation.Duration = new Duration((TimeSpan) e.NewValue);
            }));

        public TokenSplash()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mandatory DP for the foreground brush
        /// </summary>
        public Brush Foreground
        {
            get { return (Brush) GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// Mandatory DP for the background brush
        /// </summary>
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Optional DP for the unicode text we'll render
        /// </summary>
        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Optional DP for the inlines of text we'll render.
        /// Overrides Text
        /// </summary>
        public IEnumerable<Inline> Inlines
        {
            get { return (IEnumerable<Inline>) GetValue(InlinesProperty); }
            set { SetValue(InlinesProperty, value); }
        }

        /// <summary>
        /// Which side of the splash should be the tail.
        /// None hides the tail, and can be used with the SplashControl to make a tooltip.
        /// </summary>
        public TailPositionEnum TailPosition
        {
            get { return (TailPositionEnum) GetValue(TailPositionProperty); }
            set { SetValue(TailPositionProperty, value); }
        }

        /// <summary>
        /// The duration for an opacity animation that runs when the Splash becomes visible.
        /// </summary>
        public TimeSpan OpacityAnimationDuration
        {
            get { return (TimeSpan) GetValue(OpacityAnimationDurationProperty); }
            set
            {
                SetValue(OpacityAnimationDurationProperty, value );
            }
        }

        /// <summary>
        /// Measures the TextBlock with unbounded space so its desired size is the text's natural
        /// size, then pads twice. For text measuring 100 x 20, the rectangle becomes 108 x 28, the
        /// Handle's top goes to 28 - 6 = 22, and the control becomes 116 x 36.
        /// </summary>
        private void AdjustToTextSize()
        {
            TextBlock.Measure(new Size(double.MaxValue, double.MaxValue));
            var size = TextBlock.DesiredSize;
            var newSize = new Size(size.Width + WidthAdjustment, size.Height + HeightAdjustment);
            Rectangle.Width = newSize.Width;
            Rectangle.Height = newSize.Height;
            Canvas.SetTop(Handle, Rectangle.Height + HandleYOffset);
            Width = Rectangle.Width + WidthAdjustment;
            Height = Rectangle.Height + HeightAdjustment;
        }

        /// <summary>
        /// Shows the Handle first so switching from None to any other position brings it back;
        /// Hidden, unlike Collapsed, keeps its layout space.
        /// </summary>
        private void AdjustTail(TailPositionEnum tailPositionEnum)
        {
            Handle.Visibility = Visibility.Visible;
            if (tailPositionEnum == TailPositionEnum.None)
            {
                Handle.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Send the hide splash method when the splash
        /// control is clicked.
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">Event args</param>
        private void UIElement_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Handled is set before the view model check, so the preview mouse-up stops routing
            // even when no SplashViewModel is present.
            e.Handled = true;
            if (GetVm() != null) GetVm().HideSplashCommand.Execute();
        }

        /// <summary>
        /// Give access to view model to invoke commands
        /// </summary>
        /// <returns>The view model of this view</returns>
        private SplashViewModel GetVm()
        {
            // Null when DataContext is unset or of another type, in which case the click handler
            // skips the hide command.
            return DataContext as SplashViewModel;
        }
    }
}
