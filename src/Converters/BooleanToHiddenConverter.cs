using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Converts between false, true and Collapsed, Hidden
    /// </summary>
    public class BooleanToHiddenConverter : BooleanConverter<Visibility>
    {
        public BooleanToHiddenConverter()
        {
            // True keeps the layout space empty but hidden; false removes the space.
            TrueValue = Visibility.Hidden;
            FalseValue = Visibility.Collapsed;
        }
    }
}
