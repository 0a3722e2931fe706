using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.Graph;

namespace Chonk.Search;

public partial class ObjectGraph
{
    /// <summary>
    /// Splits the edges of one category into groups whose edges share no node, so that each edge
    /// of a group stands for one instance of the arrangement. An edge joins the first group it
    /// shares no node with. A group of a single edge repeats nothing and is left out.
    /// </summary>
    private static IEnumerable<List<EnrichedEdge<SearchEdge>>> GroupDependantEdges(EnrichedEdge<SearchEdge>[] edges)
    {
        List<List<EnrichedEdge<SearchEdge>>> groups = new();
        foreach (EnrichedEdge<SearchEdge> edge in edges)
        {
            List<EnrichedEdge<SearchEdge>>? group = groups.FirstOrDefault(g => !g.Any(e => e.Connects(edge)));
            if (group == null) groups.Add(Common.ListFromSingleElement(edge));
            else group.Add(edge);
        }

        return groups.Where(group => group.Count > 1);
    }
}
