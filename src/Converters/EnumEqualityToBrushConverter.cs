/*
 * There is no constructor, so both brushes start as null until TrueValue and FalseValue are
 * assigned.
 */
using System;
using System.Windows.Media;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class EnumEqualityToBrushConverter : EqualityConverter<Brush, Enum>
    {        
    }
}
