namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum BbParameterDataTypeEnum
    {
        Date,
        DateTime,
        PlainText
    }
}
