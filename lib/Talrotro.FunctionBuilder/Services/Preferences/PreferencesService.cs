/*
 * Stores the user's Preferences as XML through XmlSerializer in one file under the roaming
 * application-data folder. The Preferences getter reads that file the first time it is used, so
 * callers need not call ReadPreferences first. WritePreferences saves whatever the getter returns,
 * which is the file's contents or the defaults if nothing was loaded yet. It then raises
 * PreferencesUpdated.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Talrotro.FunctionBuilder.Common.Logging;
using Unity;

namespace Talrotro.FunctionBuilder.Services.Preferences
{
    /// <summary>
    /// Keeps the preferences in an XML file in the user's application-data folder. A missing or
    /// unreadable file gives the defaults. One instance serves the whole builder.
    /// </summary>
    public class PreferencesService : IPreferencesService
    {
        /// <summary>
        /// Built once for the Preferences type and reused by every read and write of every
        /// instance.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Preferences));

        /// <summary>
        /// Null until the first read; ReadPreferences leaves it non-null on every path, whether the
        /// file loads, is missing or fails.
        /// </summary>
        private Preferences _preferences;

        [Dependency]
        public IFbLogger Logger { get; set; }

        public event EventHandler PreferencesUpdated;

        public Preferences Preferences
        {
            get
            {
                if (_preferences == null)
                {
                    ReadPreferences();
                }
                return _preferences;
            }
        }

        private static string FilePath
        {
            // The application-data folder plus three fixed segments: the file sits two folders
            // below it, and the path is recomputed on each access.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Talrotro", "FunctionBuilder", "Preferences.xml"); }
        }

        public void ReadPreferences()
        {
            var path = FilePath;
            try
            {
                if (File.Exists(path))
                {
                    using (var stream = File.OpenRead(path))
                    {
                        // XML that is malformed or has another root throws
                        // InvalidOperationException, which the filter below catches.
                        _preferences = (Preferences)Serializer.Deserialize(stream);
                        // Leaves before the default assignment; the using block closes the stream
                        // first.
                        return;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                // Only these three exception kinds are logged and turned into defaults; any other
                // exception propagates to the caller.
                Logger.GetLogger(this).ErrorException("Can't read the preferences from " + path, ex);
            }
            // Reached when the file is missing or could not be read: SaveFormat 1, WindowWidth 0
            // and every flag true.
            _preferences = new Preferences();
        }

        public void WritePreferences()
        {
            var path = FilePath;
            // Creates the missing folders on the first save and does nothing when they exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // File.Create truncates an existing file, so the old content is replaced whole.
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, Preferences);
            }
            // Raised after the using block has closed the file, so a handler that reads it sees
            // the complete content.
            PreferencesUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
