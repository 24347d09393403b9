namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum BbParameterDataTypeEnum
    {
        // A parameter of none of the types below: its operand's values are read one by one.
        Undefined,
        PlainText,
        Date,
        DateTime
    }
}
