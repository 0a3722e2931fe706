using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Utils;
using Utils.Graph;

namespace Chonk.Matching
{
    /// <summary>
    /// Represents a node of the search tree over the fragments of a graph.
    /// </summary>
    internal class SearchState
    {
        //Index of the fragment node being examined
        internal int Node { get; set; }

        //Total number of matched edges along this path
        internal int EdgeCount { get; set; }

        //Total weight of the fragments along this path
        internal double Weight { get; set; }

        //The set of fragment nodes that can no longer be selected
        internal HashSet<int> Excluded { get; set; }

        /// <summary>
        /// Excluded starts with only the node; callers add the nodes that clash with it.
        /// </summary>
        public SearchState(int node, int edgeCount, double weight)
        {
            this.Node = node;
            this.EdgeCount = edgeCount;
            this.Weight = weight;

            // The node itself starts excluded, so a child state never reselects it.
            this.Excluded = new HashSet<int> { node };
        }

    }
}
