/*
 * Extends TextBox with watermark settings exposed as dependency properties: the watermark text,
 * its foreground brush, its visibility and a behaviour mode. Only in Default mode does the control
 * set WatermarkVisibility itself, after each text change. In other modes the visibility stays
 * whatever was last assigned to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Controls
{
    public class WatermarkTextBox : TextBox
    {
        /// <summary>
        /// One brush instance serves as the default foreground for every WatermarkTextBox.
        /// </summary>
        private static readonly SolidColorBrush DefaultBrush = new SolidColorBrush(Colors.LightSlateGray);
        public static readonly DependencyProperty WatermarkForegroundProperty = DependencyProperty.Register("WatermarkForeground", typeof(Brush), typeof(WatermarkTextBox), new PropertyMetadata(DefaultBrush));
        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register("WatermarkText", typeof(String), typeof(WatermarkTextBox), new PropertyMetadata("My Watermark"));
        /// <summary>
        /// The watermark starts visible and, in Default mode, stays so until the first text change.
        /// </summary>
        public static readonly DependencyProperty WatermarkVisibilityProperty = DependencyProperty.Register("WatermarkVisibility", typeof(Visibility), typeof(WatermarkTextBox), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty WatermarkBehaviorProperty = DependencyProperty.Register("WatermarkBehavior", typeof(WatermarkBehaviorEnum), typeof(WatermarkTextBox), new PropertyMetadata(WatermarkBehaviorEnum.Default));

        public WatermarkTextBox()
        {

        }

        public Brush WatermarkForeground
        {
            get { return (Brush)GetValue(WatermarkForegroundProperty); }
            set { SetValue(WatermarkForegroundProperty, value); }
        }

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public Visibility WatermarkVisibility
        {
            get { return (Visibility)GetValue(WatermarkVisibilityProperty); }
            set { SetValue(WatermarkVisibilityProperty, value); }
        }

        public WatermarkBehaviorEnum WatermarkBehavior
        {
            get { return (WatermarkBehaviorEnum)GetValue(WatermarkBehaviorProperty); }
            set { SetValue(WatermarkBehaviorProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The base call runs first, so TextChanged handlers see the change before the
            // visibility updates.
            base.OnTextChanged(e);

            if (WatermarkBehavior == WatermarkBehaviorEnum.Default)
            {
                // Null, empty and whitespace-only text all count as empty, so "   " still shows
                // the watermark.
                WatermarkVisibility = String.IsNullOrWhiteSpace(Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
