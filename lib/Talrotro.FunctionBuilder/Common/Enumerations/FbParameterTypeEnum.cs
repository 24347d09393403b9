namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum FbParameterTypeEnum
    {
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
        Undefined,
        Unspecified,
        UserDefinedVariable,
        VariableName
    }
}
