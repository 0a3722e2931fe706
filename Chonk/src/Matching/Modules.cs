using Chonk.DocumentGeometries;
using System.Collections.Generic;

namespace Chonk.Matching
{
    internal class GroupCollection
    {
        /// <summary>
        /// The list is held as passed, not copied.
        /// </summary>
        internal List<Cluster2> Groups { get; set; }

        internal GroupCollection(List<Cluster2> groups)
        {
            this.Groups = groups;
        }
    }

    internal class GeometryEntry
    {
        internal IDocumentGeometry Geometry { get; }
        /// <summary>
        /// Position of the geometry in its source array.
        /// </summary>
        internal int Index { get; }

        internal GeometryEntry(IDocumentGeometry geometry, int index)
        {
            Geometry = geometry;
            Index = index;
        }
    }

    internal class ClusterState2
    {
        internal int[] Indexes { get; set; }
        internal bool[] Flags { get; set; }
        internal HashSet<int> Visited { get; set; }

        /// <summary>
        /// Flags is not set here and stays null until assigned.
        /// </summary>
        internal ClusterState2(int[] indexes, HashSet<int> visited)
        {
            this.Indexes = indexes;
            this.Visited = visited;
        }
    }

    /// <summary>
    /// A cluster id with the member positions it groups; the array is stored as given.
    /// </summary>
    internal class Cluster2
    {
        internal int ClusterId { get; set; }
        internal int[] MemberIndexes { get; set; }

        internal Cluster2(int clusterId, int[] memberIndexes)
        {
            ClusterId = clusterId;
            MemberIndexes = memberIndexes;
        }
    }
}
