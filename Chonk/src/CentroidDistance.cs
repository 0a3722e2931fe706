/*
 * Computes shape descriptors as distances from each point to a centroid, the plain arithmetic mean
 * of the points. Descriptor measures one point set against its own centroid. DescriptorComposite
 * grows a prefix of point sets one set at a time and, through DescriptorsCurrentSet, measures
 * every set in that prefix against the centroid of all the prefix's points pooled together.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Chonk
{
    public static class CentroidDistance
    {
        public static double[] Descriptor(Point3d[] points)
        {
            Point3d centroid = CentroidPoints(points);
            return CentroidDistances(points, centroid);
        }
        /// <summary>
        /// Output keeps input order: element i is the Euclidean distance of point i to the
        /// centroid, so an empty set yields an empty array.
        /// </summary>
        private static double[] CentroidDistances(Point3d[] currentSubSet, Point3d centroid)
        {
            double[] output = new double[currentSubSet.Length];
            for (int i = 0; i < currentSubSet.Length; i++)
            {
                Point3d searchPoint = currentSubSet[i];

                double distance = searchPoint.DistanceTo(centroid);

                output[i] = distance;
            }
            return output;
        }
        /// <summary>
        /// Entry i-1 covers the first i sets, so 3 sets give 3 entries with 1, 2 and 3 rows, and
        /// each entry recomputes its centroid from scratch.
        /// </summary>
        public static List<double[][]> DescriptorComposite(this IList<Point3d[]> points)
        {
            List<double[][]> records = new List<double[][]>();
            for (int i = 1; i <= points.Count; i++)
            {
                double[][] currentDescriptor = DescriptorsCurrentSet(points.Take(i).ToArray());
                records.Add(currentDescriptor);
            }
            return records;
        }
        public static double[][] DescriptorsCurrentSet(IList<Point3d[]> subsetPoints)
        {
            Point3d centroid = CentroidPoints(subsetPoints.Flatten().ToArray());
            double[][] records = new double[subsetPoints.Count][];
            for (int i = 0; i < subsetPoints.Count; i++)
            {
                records[i] = CentroidDistances(subsetPoints[i], centroid);
            }
            return records;
        }
        /// <summary>
        /// An empty array divides zero by zero, giving NaN coordinates.
        /// </summary>
        public static Point3d CentroidPoints(Point3d[] points)
        {
            double averageX = 0;
            double averageY = 0;
            double averageZ = 0;

            for (int i = 0; i < points.Length; i++)
            {
                Point3d point = points[i];
                averageX += point.X;
                averageY += point.Y;
                averageZ += point.Z;
            }
            double averageXFinal = averageX / points.Length;
            double averageYFinal = averageY / points.Length;
            double averageZFinal = averageZ / points.Length;

            return new Point3d(averageXFinal, averageYFinal, averageZFinal);
        }
    }
}
