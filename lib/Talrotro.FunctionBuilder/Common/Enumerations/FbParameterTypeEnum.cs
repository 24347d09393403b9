namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum FbParameterTypeEnum
    {
        Undefined,
        Builtin,
        Comma,
        Function,
        Mandatory,
        Modify,
        Normal,
        Optional,
        Override,
        Positional,
        Required,
        Standard,
        Static,
        Unassigned,
        Unspecified,
        UserDefinedVariable,
        VariableName
    }
}
