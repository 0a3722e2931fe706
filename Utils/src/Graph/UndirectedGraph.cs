using System.Collections.Generic;
using System.Linq;

namespace Utils.Graph
{
    /// <summary>
    /// Nodes in a list; each edge joins two of them by their indexes, in either direction.
    /// </summary>
    public class UndirectedGraph<TNode, TEdge> where TEdge : Edge
    {
        public IList<TNode> Nodes { get; }
        public IList<TEdge> Edges { get; set; }

        public UndirectedGraph(IList<TNode> nodes, IList<TEdge> edges)
        {
            Nodes = nodes;
            Edges = edges;
        }

        /// <summary>
        /// For every node index, the indexes of the nodes an edge joins it to.
        /// </summary>
        public Dictionary<int, HashSet<int>> CreateLookup()
        {
            var lookup = Enumerable.Range(0, Nodes.Count).ToDictionary(index => index, _ => new HashSet<int>());
            foreach (var edge in Edges)
            {
                lookup[edge.From].Add(edge.To);
                lookup[edge.To].Add(edge.From);
            }

            return lookup;
        }

        /// <summary>
        /// The node indexes of the edges at the given edge indexes, a node once per edge it is in.
        /// </summary>
        public IEnumerable<int> NodesInEdgesByIndexes(IEnumerable<int> edgeIndexes)
        {
            return edgeIndexes.SelectMany(index => Edges[index].NodeIndices());
        }
    }
}
