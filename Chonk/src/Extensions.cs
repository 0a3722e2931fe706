using Rhino.Geometry;

namespace Chonk.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// True when every entry of the two 4x4 matrices differs by no more than tolerance.
        /// </summary>
        public static bool AlmostEqualsIsometry(this Transform a, Transform b, double tolerance)
        {
            for (var row = 0; row < 4; row++)
            {
                for (var column = 0; column < 4; column++)
                {
                    if (System.Math.Abs(a[row, column] - b[row, column]) > tolerance)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
