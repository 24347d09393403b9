using System;

namespace Talrotro.FunctionBuilder.Services.Preferences
{
    /// <summary>The user's preferences, kept between sessions.</summary>
    public interface IPreferencesService
    {
        /// <summary>The current preferences; read from the store on first use.</summary>
        Preferences Preferences { get; }

        /// <summary>Raised after <see cref="WritePreferences"/> has stored the preferences.</summary>
        event EventHandler PreferencesUpdated;

        void ReadPreferences();

        void WritePreferences();
    }
}
