/*
 * Builds an undirected graph of geometries from a descriptor-based clustering and sorts its
 * proximity edges into numbered groups. The constructor first runs ToObjectGraph, which makes one
 * node per geometry carrying its cluster index and links grouped geometries whose first descriptor
 * points lie within the search distance. It then runs IdentifySearchEdges, which reads that graph.
 * Edges are first tagged by the unordered pair of their end nodes' cluster indexes and binned by
 * length, and bins with a single edge are dropped. Each bin is then split into dependent groups,
 * and every group is given a consecutive id stored on the edge's SearchEdge data.
 */
using System.Collections.Generic;
using System.Linq;
using Chonk.Matching;
using Rhino.Geometry;
using Utils;
using Utils.Graph;

namespace Chonk.Search;

public partial class ObjectGraph
{
    public ObjectGraph(Chonk.GroupingByDescriptor.ClusterByDescriptorCreator input, double searchDistance)
    {
        // Must run before IdentifySearchEdges, which reads ObjGraph through the null-forgiving
        // operator.
        ToObjectGraph(input, searchDistance);
        IdentifySearchEdges();
    }

    private UndirectedGraph<GeometryEntry, EnrichedEdge<SearchEdge>>? ObjGraph { get; set; }

    internal UndirectedGraph<GeometryEntry, EnrichedEdge<SearchEdge>>? GetGraph() => ObjGraph;

    /// <summary>
    /// Transforms cluster tree to an undirected graph of geometries.
    /// Geometries whose first descriptor points lie within the search distance are connected by an edge carrying that distance.
    /// </summary>
    private void ToObjectGraph(GroupingByDescriptor.ClusterByDescriptorCreator objTree,
        double searchDistance)
    {
        GeometryEntry[] nodes = ExtractModelGeometries(objTree);
        List<int> indexes = objTree.GetGroupedGeometryIndexes().ToList();
        List<EnrichedEdge<SearchEdge>> edges = new();

        // Each unordered pair is tested once, because j starts after i, so no self-loops arise.
        // Only geometries returned as grouped get edges; the rest stay as nodes with no edges.
        for (int i = 0; i < indexes.Count; i++)
        {
            int objA = indexes[i];
            // Requires every grouped geometry to have descriptor points with at least one entry.
            // Edge endpoints are geometry indexes, which match node positions because nodes are
            // built over the full geometry range.
            Point3d centroidA = objTree.Input.GeometriesDocument![objA].DescriptorPoints![0];
            for (int j = i + 1; j < indexes.Count; j++)
            {
                int objB = indexes[j];
                Point3d centroidB = objTree.Input.GeometriesDocument![objB].DescriptorPoints![0];
                double distance = centroidA.DistanceTo(centroidB);
                // A distance exactly equal to searchDistance is kept, since only strictly greater
                // distances are skipped.
                if (distance > searchDistance) continue;
                edges.Add(new EnrichedEdge<SearchEdge>(objA, objB, new SearchEdge(distance)));
            }
        }

        ObjGraph = new UndirectedGraph<GeometryEntry, EnrichedEdge<SearchEdge>>(nodes, edges);
    }

    private GeometryEntry[] ExtractModelGeometries(GroupingByDescriptor.ClusterByDescriptorCreator objTree)
    {
        // Node id takes the cluster index found at position id of the mapped sequence.
        int[] modelObjects = objTree.MapToClusterIndexes(Common.RangeFromCount(objTree.Input
            .GeometriesDocument!
            .Length)).ToArray();
        return Common.RangeFromCount(modelObjects.Length)
            .Select(id => new GeometryEntry(objTree.Input.GeometriesDocument![id]!, modelObjects[id])).ToArray();
    }

    /// <summary>
    /// Assigns each edge the index of the group it belongs to.
    /// </summary>
    private void IdentifySearchEdges()
    {
        MarkEdgeCategory();
        GroupEdgesInCategory();
    }

    private void GroupEdgesInCategory()
    {
        // These are the bin ids set by MarkEdgeCategory, so this step relies on it having run
        // first.
        int[] categories = ObjGraph!.Edges.Select(edgeToSearch => edgeToSearch.Data.GetEdgeId()).Distinct()
            .ToArray();
        List<List<EnrichedEdge<SearchEdge>>> searchEdges = new();
        foreach (int category in categories)
        {
            EnrichedEdge<SearchEdge>[] usedEdges = ObjGraph!.Edges
                .Where(edgeToSearch => edgeToSearch.Data.GetEdgeId() == category).ToArray();
            IEnumerable<List<EnrichedEdge<SearchEdge>>> dependantGroups = GroupDependantEdges(usedEdges);
            searchEdges.AddRange(dependantGroups);
        }

        // Gives each dependent group its own consecutive id. For example, if bin 0 splits into two
        // groups and bin 1 stays as one group, the ids become 0, 1 and 2.
        int newCategory = 0;
        for (int i = 0; i < searchEdges.Count; i++)
        {
            for (int j = 0; j < searchEdges[i].Count; j++) searchEdges[i][j].Data.SetEdgeId(newCategory);

            newCategory++;
        }

        // Edges come out ordered group by group.
        ObjGraph!.Edges = searchEdges.SelectMany(edges => edges).ToArray();
    }

    private double[] SearchEdgeWeight(EnrichedEdge<SearchEdge> edge)
    {
        GeometryEntry nodeA = ObjGraph!.Nodes[edge.From];
        GeometryEntry nodeB = ObjGraph!.Nodes[edge.To];
        return SearchEdgeWeight(nodeA, nodeB);
    }

    private static double[] SearchEdgeWeight(GeometryEntry nodeA, GeometryEntry nodeB)
    {
        Point3d[] centroidsA = nodeA.Geometry.DescriptorPoints!;
        Point3d[] centroidsB = nodeB.Geometry.DescriptorPoints!;
        return CentroidDistance.Descriptor(nodeA.Index < nodeB.Index
            ? Common.ConcatenateArrays(centroidsA, centroidsB)
            : Common.ConcatenateArrays(centroidsB, centroidsA));
    }

    /// <summary>
    /// Marks edges for later grouping: edges joining the same pair of geometry categories and having equal length share an index.
    /// Edges without such a counterpart are dropped.
    /// </summary>
    private void MarkEdgeCategory()
    {
        // Sets each edge's Group value, which the GroupBy below keys on.
        GroupByObjTypeAccTol();
        IEnumerable<IGrouping<int, EnrichedEdge<SearchEdge>>> groups =
            ObjGraph!.Edges.GroupBy(edge => edge.Data.GetGroup());

        List<EnrichedEdge<SearchEdge>> edges = new();
        // Not reset per type pair, so bin ids are unique across the whole graph.
        int index = 0;
        foreach (IGrouping<int, EnrichedEdge<SearchEdge>> grouping in groups)
        {
            Dictionary<double, List<EnrichedEdge<SearchEdge>>> edgeCategories = new();
            foreach (EnrichedEdge<SearchEdge> groupingEdge in grouping)
            {
                // An edge joins the first bin whose key, the length of that bin's first edge, is
                // within tolerance. With a tolerance of 0.01 and lengths 5.000, 5.005 and 5.012,
                // the second edge joins the 5.000 bin. The third opens a new bin, because it is
                // compared with the key and not with 5.005.
                bool wasIn = false;
                //Checks if in any of the distance categories from stored dict.
                foreach (KeyValuePair<double, List<EnrichedEdge<SearchEdge>>> keyValuePair in edgeCategories)
                {
                    //Places edge to distance bin.
                    if (!Common.EqualDoubles(keyValuePair.Key, groupingEdge.Data.GetDistance(),
                            Globals.absoluteTolerance)) continue;
                    edgeCategories[keyValuePair.Key].Add(groupingEdge);
                    wasIn = true;
                    break;
                }

                //Opens a new bin, which doesnt exist yet
                if (!wasIn) edgeCategories[groupingEdge.Data.GetDistance()] = Common.ListFromSingleElement(groupingEdge);
            }

            //Rejects isolated edges.
            Common.RemoveAll(edgeCategories, list => list.Count == 1);
            //Reason for assigning category to an edge is to group edges easier for later.
            foreach (KeyValuePair<double, List<EnrichedEdge<SearchEdge>>> keyValuePair in edgeCategories)
            {
                foreach (EnrichedEdge<SearchEdge> edge in keyValuePair.Value)
                {
                    edge.Data.SetEdgeId(index);
                    edges.Add(edge);
                }

                index++;
            }
        }

        // Edges left in removed single-edge bins are no longer part of the graph.
        ObjGraph!.Edges = edges;
    }

    /// <summary>
    /// max is the largest cluster index among nodes, or 0 when there are no nodes.
    /// </summary>
    private void GroupByObjTypeAccTol()
    {
        //Compares edge by its end nodes.
        int max = ObjGraph!.Nodes.Select(node => node.Index).DefaultIfEmpty().Max();
        for (int i = 0; i < ObjGraph.Edges.Count; i++) MarkEdgeCategoryByObjType(max, i);
    }

    private void MarkEdgeCategoryByObjType(int max, int index)
    {
        EnrichedEdge<SearchEdge> edge = ObjGraph!.Edges[index];
        int a = ObjGraph.Nodes[edge.From].Index;
        int b = ObjGraph.Nodes[edge.To].Index;
        // Orders the pair so that both edge directions give the same value. For example, with max
        // 5, the indexes 2 and 3 give 2*5+3 = 13 in either order.
        int val = a <= b ? a * max + b : b * max + a;
        ObjGraph.Edges[index].Data.SetGroup(val);
    }
}
