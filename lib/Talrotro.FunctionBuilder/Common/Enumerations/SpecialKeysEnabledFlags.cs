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
        Comma = 16,
        OpenParenthesis = 32,
        CloseParenthesis = 64,
        EqualSign = 128
    }
}
