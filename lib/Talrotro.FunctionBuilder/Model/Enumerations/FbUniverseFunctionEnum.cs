namespace Talrotro.FunctionBuilder.Model.Enumerations
{
    public enum FbUniverseFunctionEnum
    {
        Bonds,
        Members,
        None,
        Options
    }
}
