/*
 * Maps a bound value to TrueValue when both it and the converter parameter are TComparable and
 * Equals reports them equal. Every other case gives FalseValue, including a null value or a
 * parameter of another type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class EqualityConverter<TResult, TComparable>
        : IValueConverter
    {
        public EqualityConverter()
        {
        }

        public EqualityConverter(TResult trueValue, TResult falseValue)
        {
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        public TResult TrueValue { get; set; }

        public TResult FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter written as plain text in XAML arrives as a string, so when TComparable
            // is Enum it never matches and FalseValue results.
            if (value is TComparable a)
            {
                if (parameter is TComparable b)
                {
                    return a.Equals(b)
                        ? TrueValue
                        : FalseValue;
                }
            }
            return FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns a bool that is true only when the value equals TrueValue; it
            // cannot recover which TComparable value was meant.
            return value is TResult result && EqualityComparer<TResult>.Default.Equals(result, TrueValue);
        }
    }
}
