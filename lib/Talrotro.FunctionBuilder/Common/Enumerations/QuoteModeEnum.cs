/*
 * Quoting modes; Unknown, value zero, is what an unset field holds.
 */
namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum QuoteModeEnum
    {
        Unknown,
        Always,
        Literal,
        Never,
        NoQuote
    }
}
