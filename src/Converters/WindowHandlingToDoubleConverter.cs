/*
 * Compares a WindowHandlingEnum against the parameter to pick one of two doubles; the static
 * fields expose NaN, infinity and two enum members for use with x:Static in markup.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class WindowHandlingToDoubleConverter : EqualityConverter<double, WindowHandlingEnum>
    {
        public static double NaN = double.NaN;
        public static double PositiveInfinity = double.PositiveInfinity;

        public static WindowHandlingEnum Default = WindowHandlingEnum.Default;
        public static WindowHandlingEnum NoResize = WindowHandlingEnum.NoResize;
    }
}
