/*
 * Measures how far each point lies from the centroid of the whole set, returning one distance per
 * point in the same order as the input array.
 */
using Chonk.DocumentGeometries;
using Rhino.Geometry;
using Utils;
using Utils.Graph;

namespace Chonk.Matching
{
    internal static class Distances
    {
        internal static double[] ComputeDistances(Point3d[] pts)
        {
            // The centroid is found once here and passed down, so every point is measured against
            // the same centre.
            Point3d centroid = CentroidMath.ComputeCentroid(pts);
            return ComputeDistances(pts, centroid);
        }

        private static double[] ComputeDistances(Point3d[] pts, Point3d centroid)
        {
            double[] distances = new double[pts.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                distances[i] = pts[i].DistanceTo(centroid);
            }
            return distances;
        }
    }
}
