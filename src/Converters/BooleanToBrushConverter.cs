using System.Windows.Media;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Converts between false, true and white, black
    /// </summary>
    public class BooleanToBrushConverter : BooleanConverter<Brush>
    {
        /// <summary>
        /// Each converter instance creates its own brushes, which stay mutable.
        /// </summary>
        public BooleanToBrushConverter()
        {
            TrueValue = new SolidColorBrush(Colors.Black);
            FalseValue = new SolidColorBrush(Colors.White);
        }
    }
}
