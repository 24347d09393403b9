using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Converts between false, true and (0,0,0,0) and (0,0,0,0)
    /// </summary>
    public class BooleanToMarginConverter : BooleanConverter<Thickness>
    {
        public BooleanToMarginConverter()
        {
            // Both states give a zero margin, so output never changes.
            TrueValue = new Thickness(0,0,0,0);
            FalseValue = new Thickness(0,0,0,0);
        }
    }
}
