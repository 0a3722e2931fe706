/*
 * Pairs grouped staged geometries with grouped reference geometries. It fits a plane to each
 * group's descriptor points and gathers all staged-to-reference plane transforms that agree within
 * tolerance into candidates. A lone candidate is accepted outright. Otherwise candidates are
 * weighted, linked where they overlap and narrowed by SubtreeSearch. The chosen pairs are written
 * into the shared Diff, and unpaired groups become Removed or Added IDs.
 */
using Chonk.DocumentGeometries;
using Chonk.Extensions;
using Chonk.Diff;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.Graph;

namespace Chonk.Matching
{
    internal class DiffBuilder
    {
        internal Diff.Diff Result { get; set; }

        /// <summary>
        /// The Diff is kept by reference, so results accumulate in the caller's object.
        /// </summary>
        public DiffBuilder(Diff.Diff diff) 
        {
            Result = diff;
        }

        internal void BuildDiff(List<IDocumentGeometry> groupedStagedGeometries, List<IDocumentGeometry> groupedReferenceGeometries)
        {
            // Planes keep input order, so plane index i is also the index used later to read a
            // group's ID.
            var stagedPlanes = groupedStagedGeometries.Select(x => PointDescriptors.FitPlane(x.DescriptorPoints, out _)).ToList();
            var referencePlanes = groupedReferenceGeometries.Select(x => PointDescriptors.FitPlane(x.DescriptorPoints, out _)).ToList();
            // Keyed by a representative transform. Each edge runs from a staged index to a
            // reference index.
            Dictionary<Transform, List<Edge>> edges = new Dictionary<Transform, List<Edge>>();

            for (int i = 0; i < stagedPlanes.Count; i++)
            {
                for (int j = 0; j < referencePlanes.Count; j++)
                {
                    var transform = Transform.PlaneToPlane(stagedPlanes[i], referencePlanes[j]);

                    var isNewTransform = true;

                    // Keys are scanned with a 0.01 tolerance instead of looked up by equality, so
                    // nearly equal transforms share one entry. The first key within tolerance
                    // takes the pair.
                    foreach (var key in edges.Keys)
                    {
                        if (key.AlmostEqualsIsometry(transform, 0.01))
                        {
                            edges[key].Add(new Edge(i, j));
                            isNewTransform = false;
                            break;
                        }
                    }

                    if (isNewTransform)
                    {
                        edges.Add(transform, new List<Edge> { new Edge(i, j) });
                    }
                }
            }

            // Example: 2 staged and 3 reference groups give 6 pairs. If 4 pairs agree and the
            // other 2 match nothing, this gives three candidates with 4, 1 and 1 edges.
            var matches = edges.Select(e => new Fragment(e.Key, e.Value)).ToList();

            // With one candidate there is nothing to choose between, so all its pairs are recorded
            // without weighting or search.
            if (matches.Count == 1)
            {
                AddDifference(groupedStagedGeometries, groupedReferenceGeometries, matches);
                return;
            }

            var unexplainedTransforms = SolveExplanations(groupedStagedGeometries, groupedReferenceGeometries, matches);
            AddDifference(groupedStagedGeometries, groupedReferenceGeometries, unexplainedTransforms);
        }

        /// <summary>
        /// Every edge of each given candidate is recorded under InferredIsometricallyTransformed,
        /// carrying the candidate's shared transform.
        /// </summary>
        private void AddDifference(List<IDocumentGeometry> groupedStagedGeometries, List<IDocumentGeometry> groupedReferenceGeometries, IEnumerable<Fragment> matches)
        {
            foreach (var match in matches)
            {
                foreach (var edge in match.Edges)
                {
                    var a = groupedStagedGeometries[edge.From].Id;
                    var b = groupedReferenceGeometries[edge.To].Id;

                    var diffTransform = new DiffTransform(a, b, match.Transform);

                    Result.InferredIsometricallyTransformed.Add(diffTransform);
                }
            }

            // Example: 3 staged groups with used From indices {0, 2} leave index 1, whose ID goes
            // to Removed. Reference indices absent from every To go to Added the same way.
            var usedFromIndices = matches.SelectMany(x => x.Edges.Select(e => e.From));
            var usedToIndices = matches.SelectMany(x => x.Edges.Select(e => e.To));
            var removedGeometries = groupedStagedGeometries.SelectByIndexes(Enumerable.Range(0, groupedStagedGeometries.Count).Except(usedFromIndices));

            foreach (var removedGeometry in removedGeometries)
            {
                Result.Removed.Add(removedGeometry.Id);
            }

            var addedGeometries = groupedReferenceGeometries.SelectByIndexes(Enumerable.Range(0, groupedReferenceGeometries.Count).Except(usedToIndices));

            foreach (var addedGeometry in addedGeometries)
            {
                Result.Added.Add(addedGeometry.Id);
            }
        }

        private IEnumerable<Fragment> SolveExplanations(List<IDocumentGeometry> groupedStagedGeometries, List<IDocumentGeometry> groupedReferenceGeometries, List<Fragment> transforms)
        {
            foreach (var transform in transforms)
            {
                transform.ComputeWeight(groupedStagedGeometries, groupedReferenceGeometries);
            }

            // Candidates with more pairs come first, and ties go to the lower Weight.
            var explanations = transforms.OrderByDescending(t => t.Edges.Count).ThenBy(t => t.Weight).ToList();

            // Built from the sorted list, so graph node i is explanations[i], and the search's
            // indices map back correctly.
            var solutionGraph = CreateGraphFromExplanations(explanations);

            // Example: 4 staged and 2 reference groups pass 2 to the search.
            var count = Math.Min(groupedStagedGeometries.Count, groupedReferenceGeometries.Count);
            var solver = new SubtreeSearch(solutionGraph, count);

            solver.Search();
            var best = solver.Best;

            // Best.SelectedIndexes point into the sorted explanations list.
            return explanations.SelectByIndexes(best.SelectedIndexes);
        }

        private static UndirectedGraph<Fragment, Edge> CreateGraphFromExplanations(List<Fragment> explanations)
        {
            var edges = new List<Edge>();

            // Each unordered pair is tested once, with i < j. Candidates whose OverlapsWith check
            // passes are joined, and those overlapping nothing stay unconnected.
            for (int i = 0; i < explanations.Count - 1; i++)
            {
                for (int j = i + 1; j < explanations.Count; j++)
                {
                    var a = explanations[i];
                    var b = explanations[j];

                    if (a.OverlapsWith(b))
                    {
                        edges.Add(new Edge(i, j));
                    }
                }
            }

            return new UndirectedGraph<Fragment, Edge>(explanations, edges);
        }
    }
}
