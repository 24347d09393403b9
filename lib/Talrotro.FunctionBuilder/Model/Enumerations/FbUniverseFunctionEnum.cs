namespace Talrotro.FunctionBuilder.Model.Enumerations
{
    // In this order: the autocomplete list indexes its universe function choices by the value.
    public enum FbUniverseFunctionEnum
    {
        None,
        Members,
        Bonds,
        Options
    }
}
