/*
 * The colour scheme a TextRun carries; run equality compares it too.
 */
namespace Talrotro.FunctionBuilder.Common.Text
{
    public enum TextColorSchemeEnum
    {
        Default,
        RevalidateRequired
    }
}
