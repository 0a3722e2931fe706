using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    public static class Common
    {
        /// <summary>
        /// Tolerance of AlmostEquals, for values that should agree up to rounding.
        /// </summary>
        private const double almostEqualsTolerance = 1e-6;

        /// <summary>
        /// The elements of a followed by those of b, in a new array.
        /// </summary>
        public static T[] ConcatenateArrays<T>(T[] a, T[] b)
        {
            var result = new T[a.Length + b.Length];
            Array.Copy(a, 0, result, 0, a.Length);
            Array.Copy(b, 0, result, a.Length, b.Length);
            return result;
        }

        /// <summary>
        /// 0, 1, ..., count - 1 as an array.
        /// </summary>
        public static int[] RangeArrayFromCount(int count)
        {
            return RangeFromCount(count).ToArray();
        }

        /// <summary>
        /// 0, 1, ..., count - 1.
        /// </summary>
        public static IEnumerable<int> RangeFromCount(int count)
        {
            return Enumerable.Range(0, count);
        }

        public static List<T> ListFromSingleElement<T>(T element)
        {
            return new List<T> { element };
        }

        public static bool AlmostEquals(double a, double b)
        {
            return EqualDoubles(a, b, almostEqualsTolerance);
        }

        /// <summary>
        /// True when a and b differ by no more than tolerance.
        /// </summary>
        public static bool EqualDoubles(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        /// <summary>
        /// Removes every entry whose value satisfies the predicate.
        /// </summary>
        public static void RemoveAll<TKey, TValue>(IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            var keys = dictionary.Where(pair => predicate(pair.Value)).Select(pair => pair.Key).ToList();
            foreach (var key in keys)
            {
                dictionary.Remove(key);
            }
        }

        /// <summary>
        /// Today's day number, see DayInt(DateTime).
        /// </summary>
        public static int DayInt()
        {
            return DayInt(DateTime.Now);
        }

        /// <summary>
        /// Number of whole days from DateTime.MinValue to the date's day, so that the difference of
        /// two day numbers is the count of days between the two dates; the time of day is ignored.
        /// </summary>
        public static int DayInt(DateTime date)
        {
            return (int)(date.Date.Ticks / TimeSpan.TicksPerDay);
        }

        /// <summary>
        /// The text cut to at most maxLength characters; shorter text comes back unchanged.
        /// </summary>
        public static string RemoveSafely(string text, int maxLength)
        {
            return text.Length > maxLength ? text.Remove(maxLength) : text;
        }
    }
}
