namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum FbParameterTypeEnum
    {
        Undefined,
        Builtin,
        Comma,
        Function,
        Mandatory,
        Optional,
        Override,
        Positional,
        Required,
        Standard,
        Unassigned,
        UserDefinedVariable,
        VariableName,

        // The id list of an optional parameter offers the function's optional parameters (Comma), the
        // overrides (Positional) or both (Unassigned). Its menu picks the list by these names, and a
        // blanked id is Unspecified, which offers both again.
        Modify = Comma,
        Static = Positional,
        Normal = Unassigned,
        Unspecified = Unassigned
    }
}
