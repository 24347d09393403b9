namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum BqlFieldDataTypeEnum
    {
        BINARY,
        DATE,
        NUMERIC,
        STRING,
        Boolean,
        Date,
        DateTime,
        Number,
        String
    }
}
