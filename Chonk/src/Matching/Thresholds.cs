/*
 * Holds three fixed integer levels named low, mid and high.
 */
namespace Chonk.Matching;

internal class Thresholds
{
    internal const int LowLevel = 1;
    internal const int MidLevel = 10;
    internal const int HighLevel = 90;
}
