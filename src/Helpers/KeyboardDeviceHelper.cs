using System.Windows.Input;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    /// <summary>
    /// Reads the Shift, Ctrl and Alt keys held on a keyboard as key chord parts.
    /// </summary>
    public static class KeyboardDeviceHelper
    {
        /// <summary>
        /// None only when none of Shift, Ctrl and Alt is held (other modifiers are ignored);
        /// otherwise the held ones, e.g. Ctrl+Shift gives Shift | Ctrl without None.
        /// </summary>
        public static KeyChordPartEnum GetKeyChordParts(KeyboardDevice keyboardDevice)
        {
            var modifiers = keyboardDevice.Modifiers;
            var parts = KeyChordPartEnum.Undefined;
            if (modifiers.HasFlag(ModifierKeys.Shift))
            {
                parts |= KeyChordPartEnum.Shift;
            }
            if (modifiers.HasFlag(ModifierKeys.Control))
            {
                parts |= KeyChordPartEnum.Ctrl;
            }
            if (modifiers.HasFlag(ModifierKeys.Alt))
            {
                parts |= KeyChordPartEnum.Alt;
            }
            return parts == KeyChordPartEnum.Undefined ? KeyChordPartEnum.None : parts;
        }

        public static bool IsAlt(KeyboardDevice keyboardDevice)
        {
            return GetKeyChordParts(keyboardDevice).HasFlag(KeyChordPartEnum.Alt);
        }

        public static bool IsCtrl(KeyboardDevice keyboardDevice)
        {
            return GetKeyChordParts(keyboardDevice).HasFlag(KeyChordPartEnum.Ctrl);
        }

        public static bool IsShift(KeyboardDevice keyboardDevice)
        {
            return GetKeyChordParts(keyboardDevice).HasFlag(KeyChordPartEnum.Shift);
        }
    }
}
