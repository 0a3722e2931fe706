/*
 * Holds shared limits and the mutable default tolerance; AutoBlockSettings copies
 * absoluteTolerance when constructed, so later changes don't reach existing settings.
 */
using Chonk.GroupingByDescriptor;

namespace Chonk
{
    public static class Globals
    {
        public const double absoluteToleranceMin = 0.000000001;
        public const double absoluteToleranceMax = 100000000000;
        public const ushort minAmountObjectsToShowProgress = 100;
        public const int maxGroupSizeDiff = 1000;

        public static double absoluteTolerance = 0.01;
    }
}
