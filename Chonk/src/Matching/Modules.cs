/*
 * Plain data holders for matching. No constructor validates or copies its input, so lists, arrays
 * and sets passed in stay shared with the caller.
 */
using Chonk.DocumentGeometries;
using System.Collections.Generic;

namespace Chonk.Matching
{
    internal class GroupCollection
    {
        internal List<SeedAssignment> Groups { get; set; }

        internal GroupCollection(List<SeedAssignment> groups)
        {
            this.Groups = groups;
        }
    }

    /// <summary>
    /// Links a geometry to an integer index, and both are read-only after construction.
    /// </summary>
    internal class GeometryEntry
    {
        internal IDocumentGeometry Geometry { get; }
        internal int Index { get; }

        internal GeometryEntry(IDocumentGeometry geometry, int index)
        {
            Geometry = geometry;
            Index = index;
        }
    }

    internal class Seed
    {
        internal int[] Indexes { get; set; }
        internal bool[] Flags { get; set; }
        internal HashSet<int> Visited { get; set; }

        /// <summary>
        /// Flags is not set here and stays null until assigned.
        /// </summary>
        internal Seed(int[] indexes, HashSet<int> visited)
        {
            this.Indexes = indexes;
            this.Visited = visited;
        }
    }

    /// <summary>
    /// A seed index with the positions of the seed's edges it groups; the array is stored as given.
    /// </summary>
    internal class SeedAssignment
    {
        internal int SeedIndex { get; set; }
        internal int[] MemberIndexes { get; set; }

        internal SeedAssignment(int seedIndex, int[] memberIndexes)
        {
            SeedIndex = seedIndex;
            MemberIndexes = memberIndexes;
        }
    }
}
