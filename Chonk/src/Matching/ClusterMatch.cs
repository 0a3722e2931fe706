/*
 * Reports whether a cluster search found a match. Only the two-argument constructor sets found to
 * true; the parameterless one leaves the cluster index at 0 and the match null, so callers test
 * IsFound before GetClusterIndex or GetMatch, as ClusterByDescriptorCreator does.
 */
using Chonk.GroupingByDescriptor;

namespace Chonk.Matching
{
    internal class ClusterMatch
    {
        private int clusterIndex;
        private Match match;
        private bool found;

        internal int GetClusterIndex()
        {
            return clusterIndex;
        }

        internal void SetClusterIndex(int index)
        {
            clusterIndex = index;
        }

        internal Match GetMatch()
        {
            return match;
        }

        internal void SetMatch(Match value)
        {
            match = value;
        }

        internal bool IsFound()
        {
            return found;
        }

        internal void SetFound(bool value)
        {
            found = value;
        }

        public ClusterMatch(int index, Match match)
        {
            SetClusterIndex(index);
            SetMatch(match);
            SetFound(true);
        }

        public ClusterMatch()
        {
            SetFound(false);
        }
    }
}
