/*
 * Defines a user control that exposes a sequence number and three brushes as dependency properties
 * for its XAML to bind to; it holds no logic beyond the property wrappers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Talrotro.FunctionBuilder.UI.Controls
{
    public partial class SequenceNumber : UserControl
    {
        /// <summary>
        /// The number is 1 until set.
        /// </summary>
        public static readonly DependencyProperty SequenceNumberValueProperty = DependencyProperty.Register("SequenceNumberValue", typeof(int), typeof(SequenceNumber), new PropertyMetadata(1));

        /// <summary>
        /// Each default brush is created once in the metadata, so every instance that keeps the
        /// default shares that one brush object.
        /// </summary>
        public static readonly DependencyProperty SurroundBrushProperty = DependencyProperty.Register("SurroundBrush", typeof(Brush), typeof(SequenceNumber), new PropertyMetadata(new SolidColorBrush { Color = Colors.Gray }));
        public static readonly DependencyProperty NumberBrushProperty = DependencyProperty.Register("NumberBrush", typeof(Brush), typeof(SequenceNumber), new PropertyMetadata(new SolidColorBrush { Color = Colors.Gray }));
        /// <summary>
        /// The fill defaults to transparent, while the surround and number brushes default to gray.
        /// </summary>
        public static readonly DependencyProperty FillBrushProperty = DependencyProperty.Register("FillBrush", typeof(Brush), typeof(SequenceNumber), new PropertyMetadata(new SolidColorBrush { Color = Colors.Transparent }));

        public SequenceNumber()
        {
            InitializeComponent();
        }

        public int SequenceNumberValue
        {
            get { return (int)GetValue(SequenceNumberValueProperty); }
            set { SetValue(SequenceNumberValueProperty, value); }
        }

        public Brush SurroundBrush
        {
            get { return (Brush)GetValue(SurroundBrushProperty); }
            set { SetValue(SurroundBrushProperty, value); }
        }

        public Brush NumberBrush
        {
            get { return (Brush)GetValue(NumberBrushProperty); }
            set { SetValue(NumberBrushProperty, value); }
        }

        public Brush FillBrush
        {
            get { return (Brush)GetValue(FillBrushProperty); }
            set { SetValue(FillBrushProperty, value); }
        }
    }
}
