namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum QuoteModeEnum
    {
        Always,
        Literal,
        Never,
        NoQuote,
        Unknown
    }
}
