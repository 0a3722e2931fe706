/*
 * Decides whether a set of geometries forms a straight one-dimensional array and, if so, reports
 * its two end members, its member count and the translation from one end to the other. Find1DArray
 * returns null in three cases: fewer than two members, a descriptor grouping that splits them into
 * several clusters, or first descriptor points that do not all lie on one line. Otherwise it
 * orders the members along that line and returns an Array1D.
 */
using System.Linq;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Rhino.Geometry;
using Utils;

namespace Chonk.ArraySearch
{
    /// <summary>
    /// StartIndex and EndIndex index the array passed to Find1DArray, not the sorted order, and
    /// Count is the size of that whole array.
    /// </summary>
    public class Array1D
    {
        private int startIndex;
        public int StartIndex
        {
            get => startIndex;
            set => startIndex = value;
        }
        private int endIndex;
        public int EndIndex
        {
            get => endIndex;
            set => endIndex = value;
        }
        private int count;
        public int Count
        {
            get => count;
            set => count = value;
        }
        private Vector3d translationStartToEnd;
        public Vector3d TranslationStartToEnd
        {
            get => translationStartToEnd;
            set => translationStartToEnd = value;
        }

        public Array1D(int startIndex, int endIndex, int count, Vector3d translationStartToEnd)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
            Count = count;
            TranslationStartToEnd = translationStartToEnd;
        }
    }

    public static class ArrayFinder
    {
        public static Array1D Find1DArray(IDocumentGeometry[] documentGeometries)
        {
            var length = documentGeometries.Length;

            if(length < 2)
            {
                return null;
            }

            var clusterizer = new ClusterByDescriptorCreator(documentGeometries, documentGeometries.Select(a => a.Id));
            // Zero or one cluster lets the search continue.
            if(clusterizer.ClustersByDescriptor.Count > 1)
            {
                return null;
            }

            var points = documentGeometries.Select(a => a.DescriptorPoints[0]).ToArray();
            var line = new Line(points[0], points[1]);
            // Parameters are measured on the unbounded line through the first two points, 0 at the
            // first and 1 at the second, so members beyond either end still get a value and the
            // off-line test below is not limited to the segment.
            var parameters = points.Select(line.ClosestParameter).ToArray();
            var anyOffLine = Enumerable.Range(0, parameters.Length)
                .Select(index => line.PointAt(parameters[index]).DistanceTo(points[index]))
                .Any(a => a > Globals.absoluteTolerance);

            if(anyOffLine)
            {
                return null;
            }

            // Pairs each parameter with its original index before sorting. Example: parameters 0,
            // 1 and 0.5 order as indexes 0, 2, 1, giving start 0, end 1 and count 3.
            var orderedIndexes = Enumerable.Select(parameters, (a, b) => new {Param = a, Index = b})
                                .OrderBy(a => a.Param)
                                .Select(a => a.Index).ToArray();
            var translation = documentGeometries[orderedIndexes.Last()].DescriptorPoints[0]
                              - documentGeometries[orderedIndexes.First()].DescriptorPoints[0];
            return new(orderedIndexes.First(), orderedIndexes.Last(), length, translation);
        }
    }
}
