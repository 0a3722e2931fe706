using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Utils;
using Utils.Graph;

namespace Chonk.Matching
{
    internal class PrunedSubtreeSearch
    {
        //The graph we are searching for subgraph isomorphisms
        private readonly UndirectedGraph<Fragment, Edge> fragmentGraph;

        //The lookup table to keep track of which pattern nodes are mapped to each node
        private readonly Dictionary<int, HashSet<int>> mapped;

        //The minimum threshold for consideration
        private readonly int hscore;

        //The best candidate solution
        internal MatchResult? Best { get; set; }

        //The list of selected target nodes
        private List<int> selected = new();

        //Maximum number of matches allowed
        private int maxMatches = int.MaxValue;

        internal PrunedSubtreeSearch(UndirectedGraph<Fragment, Edge> fragmentGraph, int hscore)
        {
            this.fragmentGraph = fragmentGraph;
            mapped = fragmentGraph.CreateLookup();

            this.hscore = hscore;
        }

        internal void Run()
        {
            //Create a selection out of all the target node indices
            List<int> targetIndices = Enumerable.Range(0, fragmentGraph.Nodes.Count).ToList();

            //Find a partial solution for every node in the target graph
            for (int r = 0; r < targetIndices.Count; r++)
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
            this.selected.Add(at);

            ConstructPartialSolution(root);
            return root;
        }

        private void ConstructPartialSolution(TreeNode<SearchState> root)
        {
            //Update the best solution
            CheckSelection(root);

            //Find better maximum number of matches if we can
            if (root.Value.EdgeCount == hscore)
            {
                // Reaching hscore lowers maxMatches, so from then on no path may use more
                // fragments than the shortest one that got there.
                this.maxMatches = Math.Min(this.maxMatches, this.selected.Count);
            }

            //We already have the max realistic number of matches
            if (root.Value.EdgeCount == hscore || this.selected.Count == this.maxMatches)
            {
                // Every exit pops the node pushed by Match or by the caller's loop, so selected
                // stays in step with the recursion.
                this.selected.RemoveLast();
                return;
            }

            //Cannot find enough matches, this path is a dead end
            if (!CheckIfPossible(root))
            {
                this.selected.RemoveLast();
                return;
            }

            //Find all remaining unmapped indices
            IEnumerable<int> remaining = Enumerable.Range(root.Value.Node + 1, this.fragmentGraph.Nodes.Count - (root.Value.Node + 1)).Except(root.Value.Excluded);

            //Only select as many remaining nodes as possible based on the worst match
            int nonselected = this.maxMatches - this.selected.Count;

            nonselected = Math.Min(nonselected, this.fragmentGraph.Nodes.Count - (root.Value.Node + 1));

            IEnumerable<int> notSelected = remaining.Take(Math.Min(nonselected, remaining.Count()));
            IEnumerable<Fragment> tnodes = this.fragmentGraph.Nodes.SelectByIndexes(notSelected);

            // Bound: the summed edge counts of the allowed candidates, capped at the remaining
            // count, have to reach Best.Rank, or this branch is dropped.
            int N = tnodes.Sum(q => q.Edges.Count);

            //The unmapped nodes cannot reach the best solution
            if (root.Value.EdgeCount + N < this.Best.Rank)
            {
                this.selected.RemoveLast();
                return;
            }

            // Unlike SubtreeSearch, every remaining node is tried here, not only the ones with the
            // most edges.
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

            this.selected.RemoveLast();
        }

        private bool CheckIfPossible(TreeNode<SearchState> root)
        {
            //Greedily assume the remaining nodes can be found
            int nonselected = this.maxMatches - this.selected.Count;
            nonselected = Math.Min(nonselected, this.fragmentGraph.Nodes.Count - (root.Value.Node + 1));
            // Exclusions are ignored here, so this is an upper bound that is cheap to compute.
            IEnumerable<int> notSelected = Enumerable.Range(root.Value.Node + 1, nonselected);
            IEnumerable<Fragment> tnodes = this.fragmentGraph.Nodes.SelectByIndexes(notSelected);
            int N = tnodes.Sum(q => q.Edges.Count);

            return (root.Value.EdgeCount + N) >= this.Best.Rank;
        }

        /// <summary>
        /// Order of preference: more edges first, then fewer selected fragments, then lower total
        /// Weight; on a full tie the earlier result is kept.
        /// </summary>
        private void CheckSelection(TreeNode<SearchState> root)
        {
            MatchResult match = new(this.selected.ToList(), root.Value.EdgeCount, root.Value.Weight);

            if (Best == null)
            {
                this.Best = match;
                return;
            }

            //Found more matches than before
            if (root.Value.EdgeCount > this.Best.Rank)
            {
                this.Best = match;
                return;
            }

            if (root.Value.EdgeCount == this.Best.Rank)
            {
                //Found the same number of matches with fewer nodes
                if (this.selected.Count < this.Best.SelectedIndexes.Count)
                {
                    this.Best = match;
                    return;
                }

                if (this.selected.Count == this.Best.SelectedIndexes.Count)
                {
                    //Could find a match with the same number of nodes in T, but it has shorter distance to move
                    if (root.Value.Weight < this.Best.Score)
                    {
                        this.Best = match;
                        return;
                    }
                }
            }
        }
    }
}
