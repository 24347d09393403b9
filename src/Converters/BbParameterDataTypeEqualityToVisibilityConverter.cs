/*
 * Yields Visible when the bound BbParameterDataTypeEnum equals the converter parameter, and
 * Collapsed on a mismatch or on a parameter of another type.
 */
using System.Windows;
using Talrotro.FunctionBuilder.Common.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class BbParameterDataTypeEqualityToVisibilityConverter :
        EqualityConverter<Visibility, BbParameterDataTypeEnum>
    {
        public BbParameterDataTypeEqualityToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed)
        {
        }
    }
}
