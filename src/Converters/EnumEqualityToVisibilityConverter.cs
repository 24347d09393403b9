/*
 * Yields Visible when the bound enum value equals the parameter; a value of a different enum type
 * never matches and gives Collapsed.
 */
using System;
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class EnumEqualityToVisibilityConverter : EqualityConverter<Visibility, Enum>
    {
        public EnumEqualityToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed)
        {
        }
    }
}
