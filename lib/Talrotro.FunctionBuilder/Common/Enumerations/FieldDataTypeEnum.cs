/*
 * Data types of a field; String, declared first, is the default value.
 */
namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum FieldDataTypeEnum
    {
        String,
        Bool,
        Currency,
        Date,
        DateTime,
        Float,
        Number,
        Shares,
        Time
    }
}
