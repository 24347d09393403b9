namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Converts between false, true and "No", "Yes"
    /// </summary>
    public class BooleanToStringConverter : BooleanConverter<string>
    {
        public BooleanToStringConverter()
        {
            // Text is fixed English and ignores the culture argument.
            TrueValue = "Yes";
            FalseValue = "No";
        }
    }
}
