/*
 * False yields Visible and true yields Collapsed, so the bound element disappears while the flag
 * is set.
 */
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class BooleanToInvisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToInvisibilityConverter()
        {
            FalseValue = Visibility.Visible;
            TrueValue = Visibility.Collapsed;
        }
    }
}
