using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Converts true to TrueValue and anything else (false, null, a non-bool) to FalseValue;
    /// ConvertBack gives true only for a value equal to TrueValue.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter()
        {
        }

        public BooleanConverter(T trueValue, T falseValue)
        {
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T result && EqualityComparer<T>.Default.Equals(result, TrueValue);
        }
    }
}
