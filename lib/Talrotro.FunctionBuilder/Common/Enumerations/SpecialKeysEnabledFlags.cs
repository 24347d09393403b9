using System;

namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    [Flags]
    public enum SpecialKeysEnabledFlags
    {
        None = 0,
        TabDown = 1,
        TabFromFunctionId = 2,
        TabLeft = 4,
        TabRight = 8,
        // The comma moves on as TabRight does, the open parenthesis as TabFromFunctionId does.
        Comma = TabRight,
        OpenParenthesis = TabFromFunctionId,
        CloseParenthesis = 64,
        EqualSign = 128
    }
}
