namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum BbParameterDataTypeEnum
    {
        PlainText,
        Date,
        DateTime
    }
}
