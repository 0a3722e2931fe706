/*
 * Declares three parameter matching modes: All, None and SubSet.
 */
namespace SpaceFillRevit2026.Settings
{
    public enum ParameterMatching
    {
        All,
        None,
        SubSet
    }
}
