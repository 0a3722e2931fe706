/*
 * Finds repeated structure in an object graph and proposes, for each repeat, the geometry ids of
 * its nodes. Construction groups graph edges by edge id into seeds, largest first, and marks which
 * edges in each seed differ geometrically from that seed's first edge. FindProposals grows one
 * state per seed by chaining later seeds of equal size. A later seed joins only if its edges pair
 * one-to-one with the current ones, it adds fresh nodes, its flags are compatible and its centroid
 * descriptors match. States are ranked by node coverage, kept greedily while their nodes don't
 * overlap, and turned into Guid lists.
 */
using Chonk.Matching;
using Utils;
using Utils.Graph;

namespace Chonk.Search;

public class Searcher
{
    public Searcher(ObjectGraph objectGraph, IProgress<int>? progress = null)
    {
        this.objectGraph = objectGraph;
        // Seeds() reads objectGraph, so this line must stay after that assignment. All edge
        // grouping and flag evaluation happens here, once, during construction.
        this.seeds = this.Seeds().ToArray();
        this.progressReporter = progress;
    }

    /// <summary>
    /// When cancellation stops the search, FindProposalStates yields nothing, and this method
    /// returns an empty list.
    /// </summary>
    public IEnumerable<IEnumerable<Guid>> FindProposals(CancellationToken cancellationToken = default)
    {
        var proposalStates = this.FindProposalStates(cancellationToken);
        if (proposalStates.None())
        {
            return new List<IEnumerable<Guid>>();
        }

        // Ranks states by how many distinct nodes their seeds touch, breaking ties by the first
        // assignment's member count, so the greedy pass below favours the widest states.
        var initialStates = proposalStates
            .OrderByDescending(this.NumUniqueGuids)
            .ThenByDescending(p => p.Groups[0].MemberIndexes.Length)
            .ToList();
        // The top state is always kept; a later state is kept only if none of its nodes appear in
        // any kept state. Example: with {1,2,3} kept, state {3,4} is skipped, while {5,6} is kept
        // and takenNodes becomes {1,2,3,5,6}.
        var taken = Utils.Common.ListFromSingleElement(0);
        var takenNodes = this.AllAssignedNodesForState(initialStates[0]);
        for (var subsequentStateIndex = 1; subsequentStateIndex < initialStates.Count; subsequentStateIndex++)
        {
            var state = initialStates[subsequentStateIndex];
            var nodesForState = this.AllAssignedNodesForState(state);
            if (!takenNodes.Intersect(nodesForState).Any())
            {
                taken.Add(subsequentStateIndex);
                takenNodes.UnionWith(nodesForState);
            }
        }

        return initialStates.SelectByIndexes(taken).Select(this.ProposalFromState);
    }

    /// <summary>
    /// Lists only the nodes reached through each assignment's first member edge, in discovery
    /// order, not every node the state touches, which is the set AllAssignedNodesForState builds.
    /// </summary>
    private IEnumerable<Guid> ProposalFromState(GroupCollection state)
    {
        List<int> nodeIndicesAssigned = this.NodeIndicesAssignedToState(state);
        return this.objectGraph.GetGraph().Nodes.SelectByIndexes(nodeIndicesAssigned).Select(node => node.Geometry.Id);
    }

    /// <summary>
    /// Unions the Visited sets of every seed in the state, which gives all nodes of all their
    /// edges; FindProposals uses it for overlap checks.
    /// </summary>
    private HashSet<int> AllAssignedNodesForState(GroupCollection state)
    {
        IEnumerable<int> seedIndices = state.Groups.Select(assignment => assignment.SeedIndex);
        return this.seeds.SelectByIndexes(seedIndices).Select(seed => seed.Visited).UnionMultiple();
    }

    /// <summary>
    /// Walks member position 0. It starts with all nodes of the first seed's first edge, then
    /// appends, for each later assignment, only the nodes of its first member edge that are not yet
    /// listed, so the list has no duplicates.
    /// </summary>
    private List<int> NodeIndicesAssignedToState(GroupCollection state)
    {
        var firstAssignment = state.Groups.First();
        var firstSeed = this.seeds[firstAssignment.SeedIndex];
        List<int> nodeIndicesAssigned = this.objectGraph.GetGraph().Edges[firstSeed.Indexes[0]].NodeIndices().ToList();
        for (var i = 1; i < state.Groups.Count; i++)
        {
            var assignment = state.Groups[i];
            var seed = this.seeds[assignment.SeedIndex];
            var seedEdge = this.objectGraph.GetGraph().Edges[seed.Indexes[assignment.MemberIndexes[0]]];
            var newNodeIndices = seedEdge.NodeIndices().Except(nodeIndicesAssigned);
            nodeIndicesAssigned.AddRange(newNodeIndices);
        }

        return nodeIndicesAssigned;
    }

    private void ReportProgress(int current, int max)
    {
        // Maps progress into the 10 to 100 range: current 5 of max 10 gives round(0.5*90)+10 = 55.
        // It is called before each seed is processed, so the loop's last report is for n-1 of n.
        this.progressReporter?.Report((int)Math.Round((double)current / max * 90) + 10);
    }

    /// <summary>
    /// Builds exactly one state per seed. On cancellation it discards all states built so far.
    /// </summary>
    private IEnumerable<GroupCollection> FindProposalStates(CancellationToken cancellationToken)
    {
        var initialStates = new List<GroupCollection>();
        for (var i = 0; i < this.seeds.Length; i++)
        {
            this.ReportProgress(i, this.seeds.Length);

            if (cancellationToken.IsCancellationRequested)
            {
                return Enumerable.Empty<GroupCollection>();
            }

            var initialState = this.CreateInitialStateFromSeed(i);
            initialStates.Add(initialState);
        }

        return initialStates;
    }

    /// <summary>
    /// Each pass uses assignment currentAssignmentIndex as the reference, scans every later
    /// unassigned seed and appends each one that passes all checks. A pass that adds something
    /// moves on to the next assignment; the first pass that adds nothing ends the loop.
    /// </summary>
    private GroupCollection CreateInitialStateFromSeed(int seedIndex)
    {
        var seed = this.seeds[seedIndex];

        // The starting assignment covers the whole seed, with member indexes built by
        // RangeArrayFromCount over its edge count.
        var initialState = new GroupCollection(Utils.Common.ListFromSingleElement(new SeedAssignment(seedIndex, Utils.Common.RangeArrayFromCount(seed.Indexes.Length))));

        int currentAssignmentIndex = 0;
        while (true)
        {
            var evaluate = initialState.Groups[currentAssignmentIndex];
            var evaluateSeed = this.seeds[evaluate.SeedIndex];
            var evaluateSeedEdges = this.objectGraph.GetGraph().Edges.SelectByIndexes(
                evaluateSeed.Indexes
            );
            // True when exactly one of the reference seed's edges Connects the given edge.
            var singularSeedEdgeMatch = (EnrichedEdge<SearchEdge> edge) =>
            {
                var matchCount = evaluateSeedEdges.Count(e => e.Connects(edge));
                return matchCount == 1;
            };

            bool shouldRepeat = false;
            // Only seeds after seedIndex are tried, so each state extends forward from its own
            // seed.
            for (var other = seedIndex + 1; other < this.seeds.Length; other++)
            {
                var hasAssignment = initialState.Groups.Any(assignment => assignment.SeedIndex == other);
                if (hasAssignment)
                {
                    continue;
                }

                var otherSeed = this.seeds[other];
                // Seeds are ordered by descending edge count, and every assigned seed has the
                // start seed's count, so the first size mismatch means no later seed can match.
                if (otherSeed.Indexes.Length != evaluateSeed.Indexes.Length)
                {
                    break;
                }

                var otherSeedEdges = otherSeed.Indexes.Select(this.GetEnrichedEdge);

                // Both directions must hold, so the two seeds' edges pair off one-to-one under
                // Connects.
                var allOtherSeedEdgesSingleMatch = otherSeedEdges.All(singularSeedEdgeMatch);
                var allSeedEdgesSingleMatch = evaluateSeedEdges.All(edge => otherSeedEdges.Count(e => e.Connects(edge)) == 1);

                if (!allSeedEdgesSingleMatch || !allOtherSeedEdgesSingleMatch)
                {
                    continue;
                }

                // The candidate must bring one new node per edge. A 3-edge seed whose Visited has
                // 4 nodes passes if 1 of them is already assigned (3 new) and fails if 2 are.
                var assignedNodeIndices = this.seeds.SelectByIndexes(initialState.Groups.Select(e => e.SeedIndex)).Select(seed => seed.Visited).UnionMultiple();
                var foundMatch = otherSeed.Visited.Except(assignedNodeIndices).Count() == otherSeed.Indexes.Length;
                if (!foundMatch)
                {
                    continue;
                }

                // Reorders the candidate's edges to line up with the reference's member order. The
                // one-to-one check above ensures FindIndex finds a match for each position.
                var otherEdgeIndices = this.TransformIndicesReferentialEquality(otherSeed, evaluateSeed, evaluate);
                var assignedFreeEdges = otherSeed.Flags.SelectByIndexes(otherEdgeIndices).ToArray();

                if (!SeedCompatible(evaluateSeed, evaluate, assignedFreeEdges))
                {
                    continue;
                }

                if (!this.DistancesToCentroidEqual(initialState, other, otherEdgeIndices))
                {
                    continue;
                }

                initialState.Groups.Add(new SeedAssignment(other, otherEdgeIndices));
                shouldRepeat = true;
            }

            if (shouldRepeat)
            {
                ++currentAssignmentIndex;
            }

            if (!shouldRepeat)
            {
                break;
            }
        }

        return initialState;
    }

    /// <summary>
    /// Compares free flags position by position: the two patterns must be identical or exact
    /// inverses, and the first position decides which test applies. For example, [F,T,T] accepts
    /// [F,T,T] and [T,F,F] but rejects [T,F,T].
    /// </summary>
    static bool SeedCompatible(Seed seed, SeedAssignment seedAssignment, bool[] freeEdges)
    {
        var evaluateFreeEdges = seed.Flags.SelectByIndexes(seedAssignment.MemberIndexes).ToArray();

        bool allFreeEdgesMatch;
        if (evaluateFreeEdges[0] == freeEdges[0])
        {
            allFreeEdgesMatch = evaluateFreeEdges.SequenceEqual(freeEdges);
        }
        else
        {
            allFreeEdgesMatch = evaluateFreeEdges.Zip(freeEdges, (a, b) => a != b).All(x => x);
        }

        return allFreeEdgesMatch;
    }

    /// <summary>
    /// For each member position i, collects the nodes of all assigned i-th edges plus the
    /// candidate's i-th edge, taking from each later edge only its first node not yet collected. It
    /// computes a centroid descriptor from their descriptor points and requires it to match
    /// position 0's within Globals.absoluteTolerance.
    /// </summary>
    private bool DistancesToCentroidEqual(GroupCollection state, int candidateSeedIndex,
        IEnumerable<int> candidateSeedEdgeIndices)
    {
        var allSeedEdges = this.GetSeedEdges(candidateSeedIndex, candidateSeedEdgeIndices);
        var seedEdgePoints = state.Groups.Select(this.GetSeedEdges).ToArray();
        double[]? lastDistances = null;
        for (int i = 0; i < allSeedEdges.Length; ++i)
        {
            var seedEdgePointsI = seedEdgePoints.Select(x => x[i]).ToArray();
            var edgeI = allSeedEdges[i];
            List<int> nodeIndices = new List<int>();
            var firstEdge = seedEdgePointsI.First();
            nodeIndices.AddRange(firstEdge.NodeIndices());
            for (int j = 1; j < seedEdgePointsI.Length; j++)
            {
                nodeIndices.Add(seedEdgePointsI[j].NodeIndices().Except(nodeIndices).First());
            }

            nodeIndices.Add(edgeI.NodeIndices().Except(nodeIndices).First());

            var currentDistances = CentroidDistance.Descriptor(objectGraph.GetGraph().Nodes.SelectByIndexes(nodeIndices).SelectMany(x => x.Geometry.DescriptorPoints).ToArray());
            if (i == 0)
            {
                // lastDistances is set only here, so each later position is compared with position
                // 0, not with its predecessor.
                lastDistances = currentDistances;
                continue;
            }
            if (Utils.Similarity.Same(lastDistances!, currentDistances, Utils.Common.EqualDoubles, Globals.absoluteTolerance))
            {
                continue;
            }

            return false;
        }

        return true;
    }

    EnrichedEdge<SearchEdge>[] GetSeedEdges(int seedIndex, IEnumerable<int> seedEdgeIndices)
    {
        var seed = this.seeds[seedIndex];
        return seedEdgeIndices.Select(index => seed.Indexes[index]).Select(this.GetEnrichedEdge).ToArray();
    }

    /// <summary>
    /// Result[k] is the position in a of the edge that Connects b's edge at assignment member k;
    /// FindIndex gives -1 when no edge connects.
    /// </summary>
    private int[] TransformIndicesReferentialEquality(Seed a, Seed b, SeedAssignment assignment)
    {
        int[] transformed = new int[a.Indexes.Length];
        for (int k = 0; k < b.Indexes.Length; ++k)
        {
            var edgeIndex = b.Indexes[assignment.MemberIndexes[k]];
            var edge = this.objectGraph.GetGraph().Edges[edgeIndex];
            var index = a.Indexes.FindIndex(candidate => this.objectGraph.GetGraph().Edges[candidate].Connects(edge));
            transformed[k] = index;
        }

        return transformed;
    }

    /// <summary>
    /// Returns the set of node indices touched by the given edges; MakeSeed stores it as the seed's
    /// Visited.
    /// </summary>
    private HashSet<int> UnionOfSeedEdgesByIndexes(IEnumerable<int> indexes)
    {
        return this.objectGraph.GetGraph().Edges.SelectByIndexes(indexes).SelectMany(t => t.NodeIndices()).ToHashSet();
    }

    /// <summary>
    /// Groups edge indices by edge id, largest group first. OrderByDescending is stable, so groups
    /// of equal size keep their first-appearance order. CreateInitialStateFromSeed relies on this
    /// size order for its early break.
    /// </summary>
    Seed[] Seeds()
    {
        var edgeIndexGroups = this.objectGraph.GetGraph().Edges.Select((edge, index) => new { Edge = edge, Index = index })
            .GroupBy(t => t.Edge.Data.GetEdgeId())
            .Select(g => g.Select(t => t.Index).ToArray())
            .OrderByDescending(arrayOfIndices => arrayOfIndices.Length)
            .ToArray();

        var seeds = edgeIndexGroups.Select(this.MakeSeed).ToArray();
        foreach (var seed in seeds)
        {
            this.EvaluateReferentialEquality(seed);
        }

        return seeds;
    }

    /// <summary>
    /// Mutates the seed to define which edges are 'free', namely not referentially equal to the first Edge in the group
    /// </summary>
    void EvaluateReferentialEquality(Seed seed)
    {
        var firstEdge = this.objectGraph.GetGraph().Edges[seed.Indexes[0]];
        var firstEdgePointSets = PointDescriptors.GetDescriptorPointSets(firstEdge.NodeIndices().Select(e => this.objectGraph.GetGraph().Nodes[e].Geometry).ToArray());

        // Edge 0 is the reference and is never free. Each other edge is compared point set by
        // point set at the same indexes, stopping at the first point outside tolerance.
        var free = new bool[seed.Indexes.Length];
        free[0] = false;
        for (int i = 1; i < seed.Indexes.Length; ++i)
        {
            var evaluateEdge = this.objectGraph.GetGraph().Edges[seed.Indexes[i]];
            var edgePointSets = PointDescriptors.GetDescriptorPointSets(evaluateEdge.NodeIndices().Select(e => this.objectGraph.GetGraph().Nodes[e].Geometry).ToArray());

            for (int j = 0; j < firstEdgePointSets.Length; j++)
            {
                for (int k = 0; k < firstEdgePointSets[j].Length; k++)
                {
                    var first = firstEdgePointSets[j][k];
                    var second = edgePointSets[j][k];
                    if (!first.EpsilonEquals(second, Globals.absoluteTolerance))
                    {
                        free[i] = true;
                        break;
                    }
                }

                if (free[i])
                {
                    break;
                }
            }
        }

        seed.Flags = free;
    }

    /// <summary>
    /// Counts the distinct node indices over every edge of every seed in the state; this is the
    /// main ranking key in FindProposals.
    /// </summary>
    private int NumUniqueGuids(GroupCollection state)
    {
        var seedIndices = state.Groups.Select(assignment => assignment.SeedIndex);
        var edgeIndices = this.seeds.SelectByIndexes(seedIndices).SelectMany(seed => seed.Indexes);
        var distinct = this.objectGraph.GetGraph().NodesInEdgesByIndexes(edgeIndices).ToHashSet();
        return distinct.Count;
    }

    private EnrichedEdge<SearchEdge> GetEnrichedEdge(int edgeIndex)
    {
        return this.objectGraph.GetGraph().Edges[edgeIndex];
    }

    EnrichedEdge<SearchEdge>[] GetSeedEdges(SeedAssignment seedAssignment)
    {
        return this.GetSeedEdges(seedAssignment.SeedIndex, seedAssignment.MemberIndexes);
    }

    /// <summary>
    /// The seed keeps its edge indexes and their node set; its Flags are filled afterwards by
    /// EvaluateReferentialEquality.
    /// </summary>
    Seed MakeSeed(int[] edgeIndices)
    {
        return new Seed(edgeIndices, this.UnionOfSeedEdgesByIndexes(edgeIndices));
    }

    private readonly ObjectGraph objectGraph;
    /// <summary>
    /// Ordered by descending edge count; the SeedIndex values in assignments are positions in this
    /// array.
    /// </summary>
    private readonly Seed[] seeds;
    private readonly IProgress<int>? progressReporter;
}
