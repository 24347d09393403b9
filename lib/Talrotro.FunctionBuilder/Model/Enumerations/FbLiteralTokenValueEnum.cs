namespace Talrotro.FunctionBuilder.Model.Enumerations
{
    public enum FbLiteralTokenValueEnum
    {
        Undefined,
        LParen,
        RParen,
        LCurly,
        RCurly,
        LQuote,
        RQuote,
        Comma,
        Divider,

        // The quotes around a universe-function value: the literal view model shows them as
        // "members(' and ')" and looks their text up under the quote entries.
        SingleQuote = LQuote,
        CloseParenthesis = RQuote
    }
}
