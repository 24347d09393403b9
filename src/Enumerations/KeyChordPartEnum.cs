/*
 * Bit flags for key-chord parts; None has its own bit, so it differs from Undefined, which is
 * zero.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    [Flags]
    public enum KeyChordPartEnum
    {
        Undefined   = 0,
        None        = 1 << 0,
        Shift       = 1 << 1,
        Ctrl        = 1 << 2,
        Alt         = 1 << 3
    }
}
