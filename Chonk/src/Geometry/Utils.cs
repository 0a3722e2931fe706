using Rhino.Geometry;

namespace Chonk.Geometry
{
    public static class Utils
    {
        /// <summary>
        /// True when every coordinate of a and b differs by no more than tolerance.
        /// </summary>
        public static bool AlmostEquals(Point3d a, Point3d b, double tolerance)
        {
            return a.EpsilonEquals(b, tolerance);
        }
    }
}
