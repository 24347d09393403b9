using Talrotro.FunctionBuilder.Common;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public static class Utilities
    {
        /// <summary>
        /// Asks the terminal interop whether the terminal is offline.
        /// </summary>
        public static bool IsTerminalOffline()
        {
            return BofaddinImports.IsTerminalOffline;
        }
    }
}
