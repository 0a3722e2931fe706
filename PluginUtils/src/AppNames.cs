/*
 * Holds the fixed application name strings shared across the plugins as compile-time constants.
 */
namespace PluginUtils
{
    public static class AppNames
    {
        public const string TorbeFen = "TorbeFen";

        public const string Chonk = "Chonk";

        public const string SpaceFill = "SpaceFill";

        public const string RhinoTab = "RhinoTab";
    }
}
