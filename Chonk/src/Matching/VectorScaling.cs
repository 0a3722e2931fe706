namespace Chonk.Matching
{
    internal static class VectorScaling
    {
        /// <summary>
        /// Every value multiplied by scale, in a new array.
        /// </summary>
        internal static double[] Scale(double[] values, double scale)
        {
            var scaled = new double[values.Length];

            for (var index = 0; index < values.Length; index++)
            {
                scaled[index] = values[index] * scale;
            }

            return scaled;
        }
    }
}
