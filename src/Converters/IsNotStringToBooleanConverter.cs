using System;

namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Determines if the object is not a string.
    /// </summary>
    public class IsNotStringToBooleanConverter : PredicateToBooleanConverter
    {
        public IsNotStringToBooleanConverter()
        {
            // Null is not a string, so null yields true.
            Predicate = o => !(o is String);
        }
    }
}
