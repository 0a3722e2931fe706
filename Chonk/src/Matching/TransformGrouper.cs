/*
 * Sorts descriptor clusters into four lists by the checked-in geometries they point at. Each
 * cluster's geometry indexes are looked up in the given array and split by the External flag.
 * Every cluster lands in exactly one list, and the lists are never cleared, so repeated calls
 * append.
 */
using Utils;
using System.Collections.Generic;
using System.Linq;

namespace Chonk.Matching
{
    internal class TransformGrouper
    {
        internal List<GroupingByDescriptor.ClusterByDescriptor> UniqueMatches { get; set; } = new();
        internal List<GroupingByDescriptor.ClusterByDescriptor> AmbiguousMatches { get; set; } = new();
        internal List<GroupingByDescriptor.ClusterByDescriptor> ExternalOnly { get; set; } = new();
        internal List<GroupingByDescriptor.ClusterByDescriptor> Unmatched { get; set; } = new();

        internal void GroupByMatches(DocumentGeometries.IDocumentGeometry[] groupedCheckedInGeometries, List<GroupingByDescriptor.ClusterByDescriptor> contextSimilarities)
        {
            for (int i = 0; i < contextSimilarities.Count; i++)
            {
                var descriptorSimilarity = contextSimilarities[i];

                var differentDescriptors = descriptorSimilarity.MatchByDescriptors.Select(md => md.GeometryIndex);
                var differentGeometries = groupedCheckedInGeometries.SelectByIndexes(differentDescriptors);

                // These are lazy queries, so they rerun on each Any and Count below.
                var external = differentGeometries.Where(dg => dg.External).Select(dg => dg.Id);
                var different = differentGeometries.Where(dg => !dg.External).Select(dg => dg.Id);

                // With both sides present, exactly one external and one other geometry makes a
                // unique match. For example, one external with two others is ambiguous.
                if (external.Any() && different.Any())
                {
                    if (external.Count() == 1 && different.Count() == 1)
                    {
                        UniqueMatches.Add(descriptorSimilarity);
                    }
                    else
                    {
                        AmbiguousMatches.Add(descriptorSimilarity);
                    }
                }
                else if (external.Any())
                {
                    ExternalOnly.Add(descriptorSimilarity);
                }
                else
                {
                    // Reached when no geometry is external, including a cluster that points at no
                    // geometries at all.
                    Unmatched.Add(descriptorSimilarity);
                }
            }
        }
    }
}
