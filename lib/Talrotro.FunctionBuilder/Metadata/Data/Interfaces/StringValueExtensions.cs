namespace Talrotro.FunctionBuilder.Metadata.Data.Interfaces
{
    public static class StringValueExtensions
    {
        /// <summary>string.IsNullOrWhiteSpace as a call on a parameter value's StringValue.</summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
