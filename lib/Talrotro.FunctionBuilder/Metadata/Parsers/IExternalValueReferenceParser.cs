namespace Talrotro.FunctionBuilder.Metadata.Parsers
{
    /// <summary>Tells a reference to a value outside the formula (a cell or a range) from a value.</summary>
    public interface IExternalValueReferenceParser
    {
        bool GetIsExternalValueReference(string text);
    }
}
