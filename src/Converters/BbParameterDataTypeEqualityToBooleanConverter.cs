/*
 * Specializes the generic EqualityConverter for BbParameterDataTypeEnum values with bool results,
 * passing true then false to its constructor.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class BbParameterDataTypeEqualityToBooleanConverter: EqualityConverter<bool, BbParameterDataTypeEnum>
    {
        public BbParameterDataTypeEqualityToBooleanConverter(): base(true, false)
        {
        }
    }
}
