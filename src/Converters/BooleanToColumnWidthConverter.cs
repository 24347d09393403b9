namespace Talrotro.FunctionBuilder.UI.Converters
{
    /// <summary>
    /// Converts between false, true and 0.0, NaN.
    /// Useful in DataGrid columns which wants double values as width.
    /// </summary>
    public class BooleanToColumnWidthConverter : BooleanConverter<double>
    {
        /// <summary>
        /// NaN makes the width automatic when true; false gives zero width, which hides the column.
        /// </summary>
        public BooleanToColumnWidthConverter()
        {
            TrueValue = double.NaN;
            FalseValue = 0.0;
        }
    }
}
