using System.Windows.Input;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    /// <summary>
    /// Reads the Shift, Ctrl and Alt keys held on a keyboard as key chord parts.
    /// </summary>
    public static class KeyboardDeviceHelper
    {
        public static KeyChordPartEnum GetKeyChordParts(KeyboardDevice keyboardDevice)
        {
            return GetKeyChordPartsFromModifiers(keyboardDevice.Modifiers);
        }

        /// <summary>
        /// None only when none of Shift, Ctrl and Alt is held (other modifiers are ignored);
        /// otherwise the held ones, e.g. Ctrl+Shift gives Shift | Ctrl without None. Named apart
        /// from GetKeyChordParts so that calling it never loads KeyboardDevice (PresentationCore).
        /// </summary>
        public static KeyChordPartEnum GetKeyChordPartsFromModifiers(ModifierKeys modifiers)
        {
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
