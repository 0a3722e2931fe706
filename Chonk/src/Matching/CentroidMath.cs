/*
 * Averages points into a centroid, using the same arithmetic as CentroidDistance.CentroidPoints.
 */
using Rhino.Geometry;

namespace Chonk.Matching
{
    internal static class CentroidMath
    {
        /// <summary>
        /// For (0,0,0) and (2,4,6) this returns (1,2,3), and an empty array yields NaN coordinates
        /// from zero divided by zero.
        /// </summary>
        internal static Point3d ComputeCentroid(Point3d[] points)
        {
            double sumX = 0;
            double sumY = 0;
            double sumZ = 0;

            for (int i = 0; i < points.Length; i++)
            {
                Point3d point = points[i];
                sumX += point.X;
                sumY += point.Y;
                sumZ += point.Z;
            }
            double averageX = sumX / points.Length;
            double averageY = sumY / points.Length;
            double averageZ = sumZ / points.Length;

            return new Point3d(averageX, averageY, averageZ);
        }
    }
}
