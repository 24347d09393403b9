/*
 * Field data types; upper-case and mixed-case members are distinct values, not aliases.
 */
namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum BqlFieldDataTypeEnum
    {
        STRING,
        BINARY,
        DATE,
        NUMERIC,
        Boolean,
        Date,
        DateTime,
        Number,
        String
    }
}
