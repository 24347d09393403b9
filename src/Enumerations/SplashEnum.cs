using System;

namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    /// <summary>
    /// Flags that choose how the descriptive text is first shown.
    /// </summary>
    [Flags]
    public enum SplashEnum
    {
        None = 0,               // Leave text descriptions, usage parameters as-is (the default)
        Startup = 1 << 0,       // The form is just starting to open -- show a generic description and usage.
        NonModalSplash = 1 << 1, // Stays up: SplashViewModel.HideSplashCommand sends no hide request for it.
        /// <summary>
        /// This member has its own bit, so a HasFlag test on it is true only when it is set
        /// and it can be told apart from None by value.
        /// </summary>
        FbFunctionId = 1 << 2,  // The function name is FB -- show a special, stripped-down UI (autocomplete is
                                // irrelevant for FB and no Edit UI is available) with its own text and parameter
                                // descriptions
    }
}
