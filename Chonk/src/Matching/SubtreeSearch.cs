using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Utils;
using Utils.Graph;

namespace Chonk.Matching
{
    internal class SubtreeSearch
    {
        //The graph we are searching for subgraph isomorphisms
        private readonly UndirectedGraph<Fragment, Edge> fragmentGraph;

        //The lookup table to keep track of which pattern nodes are mapped to each node
        private readonly Dictionary<int, HashSet<int>> mapped;

        //The minimum threshold for consideration
        private int hscore;

        //The best candidate solution
        internal MatchResult? Best { get; set; }

        //Flag for whether this is the first match
        private bool first = true;

        //The selection that led to the first match
        private List<int> firstSelected = new();

        //The list of selected target nodes
        private List<int> selected = new();

        //Maximum number of matches allowed
        private int maxMatches = int.MaxValue;

        internal SubtreeSearch(UndirectedGraph<Fragment, Edge> fragmentGraph, int hscore)
        {
            this.fragmentGraph = fragmentGraph;
            // mapped[i] holds the fragment nodes that cannot be chosen together with node i, and
            // it is added to Excluded whenever i is chosen.
            mapped = fragmentGraph.CreateLookup();

            this.hscore = hscore;
        }

        /// <summary>
        /// Each node in turn serves as a root, and children only take higher indices, so each set
        /// of fragments is tried once, in ascending order.
        /// </summary>
        internal void Search()
        {
            //Create a selection out of all the target node indices
            List<int> targetIndices = Enumerable.Range(0, fragmentGraph.Nodes.Count).ToList();

            //Find a partial solution for every node in the target graph
            for(int r = 0; r < targetIndices.Count; r++)
            {
                int at = targetIndices[r];

                Match(at);
            }
        }

        private TreeNode<SearchState> Match(int at)
        {
            SearchState s = new(at, fragmentGraph.Nodes[at].Edges.Count, fragmentGraph.Nodes[at].Weight);
            s.Excluded.UnionWith(mapped[at]);

            TreeNode<SearchState> root = new(s);
            // Each entry in selected is taken off again by Cull, so selected always mirrors the
            // current path.
            this.selected.Add(at);

            ConstructPartialSolution(root);
            return root;
        }

        private void ConstructPartialSolution(TreeNode<SearchState> root)
        {
            //Update the best solution
            CheckSelection(root);

            //Matches at the max
            if (root.Value.EdgeCount == hscore)
            {
                // Each return path calls Cull exactly once to pop the node this call pushed.
                Cull();
                return;
            }

            //We already have the max realistic number of matches
            if (this.selected.Count == this.maxMatches)
            {
                Cull();
                return;
            }

            //Cannot find enough matches, this path is a dead end
            if (!CheckIfPossible(root))
            {
                Cull();
                return;
            }

            //Find all remaining unmapped indices
            IEnumerable<int> remaining = Enumerable.Range(root.Value.Node + 1, this.fragmentGraph.Nodes.Count - (root.Value.Node + 1)).Except(root.Value.Excluded);

            if (remaining.None())
            {
                Cull();
                return;
            }

            //After the first match, only follow nodes with as many edges as the first solution has at this depth
            if (!first)
            {
                // After the first stop, firstSelected holds the first path, so the node at this
                // depth must have the same edge count as the node that path chose at this depth.
                int degree = this.fragmentGraph.Nodes[this.firstSelected[this.selected.Count]].Edges.Count;
                remaining = remaining.Where(j => this.fragmentGraph.Nodes[j].Edges.Count == degree);

                if (remaining.None())
                {
                    Cull();
                    return;
                }
            }

            //Only select as many remaining nodes as possible based on the worst match
            int nonselected = this.maxMatches - this.selected.Count;

            nonselected = Math.Min(nonselected, this.fragmentGraph.Nodes.Count - (root.Value.Node + 1));

            // Only the first maxMatches - selected.Count candidates are looked at, since a deeper
            // path could not be accepted anyway.
            IEnumerable<int> notSelected = remaining.Take(Math.Min(nonselected, remaining.Count()));
            IEnumerable<Fragment> tnodes = this.fragmentGraph.Nodes.SelectByIndexes(notSelected);

            // Of those candidates, only the ones with the highest edge count get followed.
            int N = tnodes.Max(q => q.Edges.Count);

            //Only keep the nodes with the most edges
            remaining = notSelected.Where(j => this.fragmentGraph.Nodes[j].Edges.Count == N);

            if (remaining.None())
            {
                Cull();
                return;
            }

            foreach (int next in remaining)
            {
                SearchState match = new(next, this.fragmentGraph.Nodes[next].Edges.Count + root.Value.EdgeCount, this.fragmentGraph.Nodes[next].Weight + root.Value.Weight);
                match.Excluded.UnionWith(root.Value.Excluded);
                match.Excluded.UnionWith(mapped[next]);

                TreeNode<SearchState> subTree = new(match);

                //Iterate nodes while this subtree is still a viable option
                if (subTree.Value.EdgeCount <= this.hscore)
                {
                    root.AddChild(subTree);
                    this.selected.Add(next);
                    ConstructPartialSolution(subTree);
                }
            }

            Cull();
        }

        private void Cull()
        {
            // The first stop locks in the target: hscore becomes Best.Rank, maxMatches becomes the
            // length of that path, and the pruning that depends on Best is switched on.
            if (first)
            {
                this.firstSelected = this.selected.ToList();
                // Best cannot be null here, because CheckSelection always runs before Cull.
                this.hscore = Best.Rank;
                this.maxMatches = this.selected.Count;

                first = false;
            }

            this.selected.RemoveLast();
        }

        private bool CheckIfPossible(TreeNode<SearchState> root)
        {
            //Greedily assume the remaining nodes can be found
            int nonselected = this.maxMatches - this.selected.Count;
            // For example, with maxMatches 4, two nodes selected and Node 7 of 10, this looks at
            // nodes 8 and 9.
            nonselected = Math.Min(nonselected, this.fragmentGraph.Nodes.Count - (root.Value.Node + 1));
            IEnumerable<int> notSelected = Enumerable.Range(root.Value.Node + 1, nonselected);
            IEnumerable<Fragment> tnodes = this.fragmentGraph.Nodes.SelectByIndexes(notSelected);
            int N = tnodes.Sum(q => q.Edges.Count);

            // Bound: the current edges plus the edge counts of the next nodes by index, ignoring
            // exclusions, have to reach Best.Rank for the path to go on.
            return (root.Value.EdgeCount + N) >= this.Best.Rank;
        }

        private void CheckSelection(TreeNode<SearchState> root)
        {
            MatchResult match = new(this.selected.ToList(), root.Value.EdgeCount, root.Value.Weight);

            if (Best == null)
            {
                this.Best = match;
                return;
            }

            // Until the first stop, a result with more edges replaces Best; after that, only
            // results with exactly Best.Rank edges and a smaller Weight can replace it.
            if (first)
            {
                //If we overshot the threshold
                if (root.Value.EdgeCount > this.Best.Rank)
                {
                    this.Best = match;
                    return;
                }
            }
            else
            {
                //We will always have a threshold
                if (root.Value.EdgeCount == this.Best.Rank)
                {
                    //Did we move the target the least amount possible so far
                    if (root.Value.Weight < this.Best.Score)
                    {
                        this.Best = match;
                    }
                }
            }
        }
    }
}
