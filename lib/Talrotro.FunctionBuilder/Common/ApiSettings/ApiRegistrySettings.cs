using Microsoft.Win32;

namespace Talrotro.FunctionBuilder.Common.ApiSettings
{
    /// <summary>
    /// Switches read from the DWORD values under HKEY_CURRENT_USER\Software\Talrotro\FunctionBuilder,
    /// each named as its method without "Is"/"EnabledFor" (e.g. "UiAutomation"). A non-zero value turns a
    /// switch on; a missing value or key leaves it off. They are read at each call.
    /// </summary>
    public static class ApiRegistrySettings
    {
        private const string SettingsKey = @"HKEY_CURRENT_USER\Software\Talrotro\FunctionBuilder";

        /// <summary>Look up, for the fields in the autocomplete list, which of them take overrides.</summary>
        public static bool FbFieldsCanHaveOverridesDisplay()
        {
            return IsOn("FbFieldsCanHaveOverridesDisplay");
        }

        public static bool IsAdornerMenuDisabled()
        {
            return IsOn("AdornerMenuDisabled");
        }

        public static bool IsEnabledForSoftwareRendering()
        {
            return IsOn("SoftwareRendering");
        }

        /// <summary>Give the tokens automation ids for UI test tools.</summary>
        public static bool IsEnabledForUiAutomation()
        {
            return IsOn("UiAutomation");
        }

        /// <summary>Use the Windows 10 window frame.</summary>
        public static bool IsEnabledForW10Chrome()
        {
            return IsOn("W10Chrome");
        }

        private static bool IsOn(string name)
        {
            return Registry.GetValue(SettingsKey, name, null) is int value && value != 0;
        }
    }
}
