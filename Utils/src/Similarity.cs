using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    /// <summary>
    /// Sequence comparisons element by element with a tolerance-taking comparer.
    /// </summary>
    public static class Similarity
    {
        /// <summary>
        /// True when the elements at each position both sequences have agree; positions past the
        /// end of the shorter sequence are not compared.
        /// </summary>
        public static bool Same<T>(this IList<T> a, IList<T> b, Func<T, T, double, bool> equals, double tolerance)
        {
            var count = Math.Min(a.Count, b.Count);
            for (var i = 0; i < count; i++)
            {
                if (!equals(a[i], b[i], tolerance))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Like Same, but sequences of different lengths are never the same.
        /// </summary>
        public static bool SameWithSameLength<T>(this IList<T> a, IList<T> b, Func<T, T, double, bool> equals, double tolerance)
        {
            return a.Count == b.Count && a.Same(b, equals, tolerance);
        }

        /// <summary>
        /// True when b is a, read as a closed loop from any start, in either direction.
        /// </summary>
        public static bool SameCircularReflected<T>(this IList<T> a, IList<T> b, Func<T, T, double, bool> equals, double tolerance)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            var reversed = b.Reverse().ToList();
            for (var shift = 0; shift < Math.Max(b.Count, 1); shift++)
            {
                if (a.Same(b.CreateShiftedWrapped(shift).ToList(), equals, tolerance) ||
                    a.Same(reversed.CreateShiftedWrapped(shift).ToList(), equals, tolerance))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
