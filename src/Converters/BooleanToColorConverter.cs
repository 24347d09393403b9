using System.Windows.Media;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Converts between false, true and white, black
    /// </summary>
    public class BooleanToColorConverter : BooleanConverter<Color>
    {
        /// <summary>
        /// True maps to black and false to white.
        /// </summary>
        public BooleanToColorConverter()
        {
            TrueValue = Colors.Black;
            FalseValue = Colors.White;
        }
    }
}
