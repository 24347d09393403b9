/*
 * Flag decorations of a TextRun that combine by bitwise or; None is zero, the empty set.
 */
using System;

namespace Talrotro.FunctionBuilder.Common.Text
{
    [Flags]
    public enum TextDecorationEnum
    {
        None = 0,
        Bold = 1,
        Underline = 2,
        Hyperlink = 4
    }
}
