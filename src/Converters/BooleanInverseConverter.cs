/*
 * Passes false, then true, to the BooleanConverter constructor, mapping a bool to a bool.
 */
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    public class BooleanInverseConverter : BooleanConverter<bool>
    {
        public BooleanInverseConverter() : base(false, true)
        {
        }
    }
}
