/*
 * Both results default to HorizontalAlignment.Left, the zero value, until TrueValue and FalseValue
 * are set.
 */
using System;
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class EnumEqualityToHorizontalAlignmentConverter : EqualityConverter<HorizontalAlignment, Enum>
    {        
    }
}
