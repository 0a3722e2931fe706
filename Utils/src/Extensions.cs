using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    public static class Extensions
    {
        /// <summary>
        /// The elements at the given indexes, in the order of the indexes.
        /// </summary>
        public static IEnumerable<T> SelectByIndexes<T>(this IList<T> source, IEnumerable<int> indexes)
        {
            return indexes.Select(index => source[index]);
        }

        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> source)
        {
            return source.SelectMany(items => items);
        }

        public static T[] ToFlattenedArray<T>(this IEnumerable<IEnumerable<T>> source)
        {
            return source.Flatten().ToArray();
        }

        /// <summary>
        /// Index of the first element that satisfies the predicate, or -1 when none does.
        /// </summary>
        public static int FindIndex<T>(this IList<T> source, Func<T, bool> predicate)
        {
            for (var i = 0; i < source.Count; i++)
            {
                if (predicate(source[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public static bool None<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        public static void RemoveLast<T>(this List<T> source)
        {
            source.RemoveAt(source.Count - 1);
        }

        public static int IndexOfLastElement<T>(this ICollection<T> source)
        {
            return source.Count - 1;
        }

        /// <summary>
        /// The element after index, the first one after the last.
        /// </summary>
        public static T Next<T>(this IList<T> source, int index)
        {
            return source[(index + 1) % source.Count];
        }

        /// <summary>
        /// The element before index, the last one before the first.
        /// </summary>
        public static T Prev<T>(this IList<T> source, int index)
        {
            return source[(index - 1 + source.Count) % source.Count];
        }

        public static HashSet<T> UnionMultiple<T>(this IEnumerable<IEnumerable<T>> sets)
        {
            var union = new HashSet<T>();
            foreach (var set in sets)
            {
                union.UnionWith(set);
            }

            return union;
        }

        /// <summary>
        /// The sequence read as a loop starting at index shift: shift 1 on A,B,C gives B,C,A.
        /// Shifts outside the range wrap around.
        /// </summary>
        public static IEnumerable<T> CreateShiftedWrapped<T>(this IList<T> source, int shift)
        {
            var count = source.Count;
            if (count == 0)
            {
                yield break;
            }

            var start = ((shift % count) + count) % count;
            for (var i = 0; i < count; i++)
            {
                yield return source[(start + i) % count];
            }
        }
    }
}
