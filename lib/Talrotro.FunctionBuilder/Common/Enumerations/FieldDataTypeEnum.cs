namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum FieldDataTypeEnum
    {
        Bool,
        Currency,
        Date,
        DateTime,
        Float,
        Number,
        Shares,
        String,
        Time
    }
}
