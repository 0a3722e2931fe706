using System.Collections.Generic;

namespace Utils.Graph
{
    /// <summary>
    /// An edge between the nodes at indexes From and To of a graph's node list.
    /// </summary>
    public class Edge
    {
        public int From { get; }
        public int To { get; }

        public Edge(int from, int to)
        {
            From = from;
            To = to;
        }

        public IEnumerable<int> NodeIndices()
        {
            yield return From;
            yield return To;
        }

        /// <summary>
        /// True when the two edges share a node.
        /// </summary>
        public bool Connects(Edge other)
        {
            return From == other.From || From == other.To || To == other.From || To == other.To;
        }
    }
}
