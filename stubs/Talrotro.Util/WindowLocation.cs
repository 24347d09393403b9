// Stands in for Talrotro.Util's WindowLocation: the Win32 RECT that the window managers read.
using System.Runtime.InteropServices;

namespace Talrotro.Util
{
    public static class WindowLocation
    {
        /// <summary>The Win32 RECT, in screen or client pixels.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public int Width
            {
                get { return Right - Left; }
            }

            public int Height
            {
                get { return Bottom - Top; }
            }
        }
    }
}
