using System;
using System.IO;
using Talrotro.FunctionBuilder.Services.Preferences;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Services
{
    public class PreferencesServiceTests
    {
        [Fact]
        public void PreferencesStartFromDefaultsAndComeBackAsWritten()
        {
            // Under Mono the application-data folder follows XDG_CONFIG_HOME.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                Assert.Equal(folder, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

                var service = new PreferencesService();
                var p = service.Preferences;
                Assert.Equal(0, p.WindowWidth);
                Assert.Equal(1, p.SaveFormat);
                Assert.True(p.ShowHintInPrompt && p.HintShouldAnimate && p.ShowSplash && p.AutoEditOnCellChanged);

                var updates = 0;
                service.PreferencesUpdated += (s, e) => updates++;
                p.WindowWidth = 640;
                p.SaveFormat = 3;
                p.ShowSplash = false;
                p.HintShouldAnimate = false;
                service.WritePreferences();
                Assert.Equal(1, updates);

                var other = new PreferencesService();
                other.ReadPreferences();
                Assert.Equal(640, other.Preferences.WindowWidth);
                Assert.Equal(3, other.Preferences.SaveFormat);
                Assert.False(other.Preferences.ShowSplash || other.Preferences.HintShouldAnimate);
                Assert.True(other.Preferences.ShowHintInPrompt && other.Preferences.AutoEditOnCellChanged);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
