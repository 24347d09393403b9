// Stands in for the terminal's command interop; the terminal is a host program, so this sends nothing and reports the terminal online.
namespace Talrotro.FunctionBuilder.Common
{
    public static class BofaddinImports
    {
        /// <summary>
        /// Whether the terminal is offline: nothing sets it, so the stand-in reports the terminal online.
        /// </summary>
        public static bool IsTerminalOffline { get; set; }

        public static void SendTerminalCommandInterop(string command, int panel)
        {
        }
    }
}
