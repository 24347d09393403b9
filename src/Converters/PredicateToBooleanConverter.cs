using System;
using System.Globalization;
using System.Windows.Data;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Converts a value to the result of Predicate on it; subclasses set the predicate. One way only.
    /// </summary>
    public class PredicateToBooleanConverter : IValueConverter
    {
        public Predicate<object> Predicate { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Predicate(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
