/*
 * TrueValue and FalseValue start at 0.0; the static NaN and PositiveInfinity fields let markup
 * supply other values through x:Static.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class EnumEqualityToDoubleConverter : EqualityConverter<double, Enum>
    {
        public static double NaN = double.NaN;
        public static double PositiveInfinity = double.PositiveInfinity;
    }
}
