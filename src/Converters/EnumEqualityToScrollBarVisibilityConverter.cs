/*
 * Both results default to ScrollBarVisibility.Disabled, the zero value, until TrueValue and
 * FalseValue are set.
 */
using System;
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class EnumEqualityToScrollBarVisibilityConverter : EqualityConverter<ScrollBarVisibility, Enum>
    {        
    }
}
