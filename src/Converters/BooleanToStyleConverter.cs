/*
 * Sets no Style pair itself; TrueValue and FalseValue are left for the declaring markup to assign.
 */
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class BooleanToStyleConverter : BooleanConverter<Style> { }
}
