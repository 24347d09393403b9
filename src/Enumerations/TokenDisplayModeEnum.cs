/*
 * Bit flags for token display, where All combines both bits.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    [Flags]
    public enum TokenDisplayModeEnum
    {
        ShowFormula = 1 << 0,
        ExternalValue = 1 << 1,
        All = ShowFormula | ExternalValue,
        /// <summary>
        /// MaxValue equals All (1 | 2 = 3) and MinValue equals ShowFormula (1), so valid
        /// combinations run from 1 to 3.
        /// </summary>
        MaxValue = All,
        MinValue = ShowFormula
    }
}
