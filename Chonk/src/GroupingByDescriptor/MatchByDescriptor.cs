/*
 * Pairs a geometry index with its reflection relative to its cluster's first member; null means
 * the comparison gave no mirror value.
 */
namespace Chonk.GroupingByDescriptor
{
    public class MatchByDescriptor
    {
        public int GeometryIndex { get; set; }
        public bool? RelativeReflection { get; set; }

        public MatchByDescriptor(int geometryIndex, bool? relativeReflection)
        {
            GeometryIndex = geometryIndex;
            RelativeReflection = relativeReflection;
        }
    }
}
