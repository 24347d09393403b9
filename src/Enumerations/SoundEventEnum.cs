/*
 * Names the sound events that can be raised; Beep is the only one.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum SoundEventEnum
    {
        Beep,
    }
}
