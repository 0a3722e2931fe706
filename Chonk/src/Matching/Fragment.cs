using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Utils;
using Utils.Graph;
using Chonk.DocumentGeometries;

namespace Chonk.Matching
{
    internal class Fragment
    {
        //Transformation used to instantiate the pattern
        internal Transform Transform { get; set; }

        //Set of matches between the pattern and target
        internal List<Edge> Edges { get; set; }

        //Distance the target would need to move for this match
        internal double Weight { get; set; }

        /// <summary>
        /// Weight stays zero until ComputeWeight is called.
        /// </summary>
        public Fragment(Transform trans, List<Edge> matching)
        {
            this.Transform = trans;
            this.Edges = matching;
        }

        /// <summary>
        /// Determine if this solution would intersect another.
        /// </summary>
        /// <param name="other">Another solution.</param>
        /// <returns>True if they intersect.</returns>
        internal bool OverlapsWith(Fragment other)
        {
            // Two fragments overlap if they share any pattern node (From) or any target node (To),
            // which keeps placements from reusing a node on either side.
            HashSet<int> mine = Edges.Select(m => m.From).ToHashSet();
            HashSet<int> theirs = other.Edges.Select(m => m.From).ToHashSet();

            //Check if pattern node matches are duplicated
            if (mine.Overlaps(theirs))
            {
                return true;
            }

            mine = Edges.Select(m => m.To).ToHashSet();
            theirs = other.Edges.Select(m => m.To).ToHashSet();

            //Check if target node matches are duplicated
            return mine.Overlaps(theirs);
        }

        /// <summary>
        /// Weight is the sum, over every edge, of the distance between the first descriptor points
        /// of the matched pattern and target nodes; with no edges it is zero.
        /// </summary>
        internal void ComputeWeight(List<IDocumentGeometry> patternNodes, List<IDocumentGeometry> targetNodes)
        {
            this.Weight = 0;

            //Calculate distance from original position
            for (int i = 0; i < Edges.Count; i++)
            {
                Edge e = Edges[i];

                // For example, edges with distances 1.5 and 2 give a weight of 3.5.
                this.Weight += patternNodes[e.From].DescriptorPoints[0].DistanceTo(targetNodes[e.To].DescriptorPoints[0]);
            }
        }
    }
}
