using PluginUtils;

namespace SpaceFillRevit2026
{
    /// <summary>
    /// The add-in's licence check: PluginUtils' Check for SpaceFill.
    /// </summary>
    internal static class Licensing
    {
        /// <summary>
        /// True only when Check accepts the licence; licenseType is the type Check reports.
        /// </summary>
        internal static bool CheckLicense(int daysToNotCheck, out int licenseType)
        {
            CheckResult result = new Check(AppNames.SpaceFill).CheckLicense(daysToNotCheck);
            licenseType = result.LicenseType;
            return result.Ok;
        }

        internal static bool LicenseExists()
        {
            return File.Exists(Utilities.GetLicensePath(AppNames.SpaceFill));
        }
    }
}
