/*
 * Keeps one process-wide settings object, loaded lazily from a JSON file in the app data folder
 * and written back as indented JSON. Loading and saving swallow every exception, and a missing or
 * unreadable file falls back to built-in defaults. UpdateSettings replaces the shared object and
 * persists it at once.
 */
using Autodesk.Revit.DB;
using System.IO;
using System.Text.Json;

namespace SpaceFillRevit2026.Settings
{
    public static class SettingsManager
    {
        /// <summary>
        /// Null until the first load; the CurrentSettings getter triggers LoadSettings then.
        /// </summary>
        private static Settings _currentSettings;
        private static readonly string _settingsFilePath;

        static SettingsManager()
        {
            _settingsFilePath = Path.Combine(PluginUtils.Utilities.GetAppDataDirectoryApp("SpaceFill"), "settings.json");
        }

        public static Settings CurrentSettings
        {
            get
            {
                if (_currentSettings == null)
                {
                    LoadSettings();
                }
                return _currentSettings;
            }
        }

        public static void LoadSettings()
        {
            try
            {

                // When the file is absent, _currentSettings keeps whatever it already held.
                if (File.Exists(_settingsFilePath))
                {
                    string json = File.ReadAllText(_settingsFilePath);
                    _currentSettings = JsonSerializer.Deserialize<Settings>(json);
                }


            }
            catch
            {
                // Ignore errors and use default settings
            }
            // Sits outside the try, so a parse failure or a JSON literal null still ends with a
            // non-null object.
            if(_currentSettings == null)
            {

                _currentSettings = new Settings(ParameterMatching.All, 0.001, true);
            }

        }

        public static void SaveSettings()
        {
            try
            {
                // If nothing was ever loaded or set, the existing file is left untouched.
                if (_currentSettings == null)
                    return;

                string json = JsonSerializer.Serialize(_currentSettings, new JsonSerializerOptions { WriteIndented = true });
                string directory = Path.GetDirectoryName(_settingsFilePath);

                // Creating the folder first keeps WriteAllText from failing on the first save.
                if (directory != null && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                File.WriteAllText(_settingsFilePath, json);
            }
            catch
            {
                // Ignore save errors
            }
        }

        public static void UpdateSettings(Settings settings)
        {
            // A null argument skips the write, and the next CurrentSettings read reloads from
            // disk.
            _currentSettings = settings;
            SaveSettings();
        }
    }
}
