/*
 * Builds file system paths for a plugin: asset folders beside the executing assembly, and per-app
 * folders under the user's roaming application data directory, where settings and the license file
 * live. Paths are joined by string concatenation with mixed separators rather than Path.Combine.
 */
using System;
using System.IO;
using System.Reflection;

namespace PluginUtils
{
    public static class Utilities
    {
        public static string GetAssetsPath()
        {
            return GetAssemblyDirectory() + "/Assets/";
        }
        
        public static string GetModelsPath()
        {
            return GetAssetsPath() + "Models/";
        }
        
        public static string GetTemplatesPath()
        {
            return GetAssetsPath() + "Templates\\";
        }

        public static string GetAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string GetAppDataDirectoryApp(string appName)
        {
            // For an app name X this yields the roaming AppData folder followed by \X; nothing
            // here creates it, which is what EnsureAppDataFolderExistence does.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + appName;
        }

        public static string GetCustomSettingsPath(string appName)
        {
            return GetAppDataDirectoryApp(appName) + "/settings.json";
        }

        public static string GetLicensePath(string appName)
        {
            // The doubled slash is accepted by Windows path handling and resolves to the same
            // file.
            return GetAppDataDirectoryApp(appName) + "//license.txt";
        }

        public static string GetChonkSettingsPath()
        {
            return GetAppDataDirectoryApp("Chonk") + "/chonk_settings.json";
        }

        public static void EnsureAppDataFolderExistence(string appName)
        {
            Utils.IO.CreateDirectoryIfNotExists(GetAppDataDirectoryApp(appName));
        }
    }
}
