/*
 * Default is an alias of HideWhenTextBoxHasText, both zero; DisplayBoth is one.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum WatermarkBehaviorEnum
    {
        Default = HideWhenTextBoxHasText,
        HideWhenTextBoxHasText = 0,
        DisplayBoth,
    }
}
