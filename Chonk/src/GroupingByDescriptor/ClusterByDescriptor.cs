/*
 * Groups the descriptor matches that form one cluster; GeometryIndexes builds a fresh set on each
 * call, so an index that appears twice is counted once.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Chonk.GroupingByDescriptor
{
    public class ClusterByDescriptor
    {
        public List<MatchByDescriptor> MatchByDescriptors { get; set; }

        public ClusterByDescriptor(List<MatchByDescriptor> matchByDescriptors)
        {
            MatchByDescriptors = matchByDescriptors;
        }

        public HashSet<int> GeometryIndexes()
        {
            return MatchByDescriptors.Select(a => a.GeometryIndex).ToHashSet();
        }
    }
}
