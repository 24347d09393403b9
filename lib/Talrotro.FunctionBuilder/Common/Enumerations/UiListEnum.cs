/*
 * Two UI list kinds; UiCommon, value zero, is the default.
 */
namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    public enum UiListEnum
    {
        UiCommon,
        UiSpecific
    }
}
