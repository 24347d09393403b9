namespace Talrotro.FunctionBuilder.Model.Enumerations
{
    public enum FbLiteralTokenValueEnum
    {
        CloseParenthesis,
        Comma,
        Divider,
        LCurly,
        LParen,
        LQuote,
        RCurly,
        RParen,
        RQuote,
        SingleQuote,
        Undefined
    }
}
