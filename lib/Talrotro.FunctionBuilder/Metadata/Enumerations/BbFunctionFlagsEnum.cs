namespace Talrotro.FunctionBuilder.Metadata.Enumerations
{
    public enum BbFunctionFlagsEnum
    {
        SP
    }
}
