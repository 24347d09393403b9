/*
 * Specializes EqualityConverter for BbParameterDataTypeEnum values with Visibility results,
 * passing Collapsed first and Visible second, so Collapsed sits where the boolean variant passes
 * true.
 */
using System.Windows;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class BbParameterDataTypeEqualityToInvisibilityConverter : EqualityConverter<Visibility, BbParameterDataTypeEnum>
    {
        public BbParameterDataTypeEqualityToInvisibilityConverter(): base(Visibility.Collapsed, Visibility.Visible)
        {
        }
    }
}
