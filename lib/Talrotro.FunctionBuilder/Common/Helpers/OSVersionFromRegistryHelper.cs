using Microsoft.Win32;

namespace Talrotro.FunctionBuilder.Common.Helpers
{
    /// <summary>
    /// Reads the Windows version from the registry, since Environment.OSVersion reports an older version
    /// to programs that do not declare themselves compatible with Windows 10.
    /// </summary>
    public static class OSVersionFromRegistryHelper
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>True on Windows 10 (and on Windows 11, which gives the same major version).</summary>
        public static bool IsWindows10()
        {
            return Registry.GetValue(CurrentVersionKey, "CurrentMajorVersionNumber", null) as int? == 10;
        }
    }
}
