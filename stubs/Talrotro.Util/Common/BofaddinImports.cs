// Stands in for the terminal's command interop; the terminal is a host program, so this sends nothing.
namespace Talrotro.FunctionBuilder.Common
{
    public static class BofaddinImports
    {
        /// <summary>
        /// Whether the terminal is offline: no terminal runs here, so a test or the example host sets it.
        /// </summary>
        public static bool IsTerminalOffline { get; set; }

        public static void SendTerminalCommandInterop(string command, int panel)
        {
        }
    }
}
