/*
 * Sorts geometries from an external set and an internal set into a Diff of unchanged, added,
 * removed, changed and transformed items. Run first pairs geometries that share an id and sends
 * each pair through AddOneToOneCluster. The remaining geometries are concatenated into
 * DocumentGeometries, clustered by descriptor and grouped by TransformGrouper. The grouper's lists
 * then feed Removed and Added, the one-to-one matches, and the ambiguous clusters, which
 * coincidence checks narrow before DiffBuilder handles what is left. Cluster indexes point into
 * DocumentGeometries, and every step writes into the shared Diff field, so Run must set both
 * before any Add method runs.
 */
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Chonk.Matching;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Chonk.Diff;

public class Classifier
{
    private IDocumentGeometry[] documentGeometries;
    private Diff diff;
    /// <summary>
    /// Ids present in both input sets; Run replaces this set on each call.
    /// </summary>
    private HashSet<Guid> sameIds = new HashSet<Guid>();
    /// <summary>
    /// These are the same set objects the caller passes to Run, so the ExceptWith calls there also
    /// remove the shared ids from the caller's sets.
    /// </summary>
    private HashSet<Guid> externalIds;
    private HashSet<Guid> internalIds;


    /// <summary>
    /// Holds the external geometries followed by the internal ones whose ids were not shared. Every
    /// cluster's indexes refer to positions in this array, so it must not be reassigned between
    /// clustering and the Add methods.
    /// </summary>
    public IDocumentGeometry[] DocumentGeometries
    {
        get { return documentGeometries; }
        set { documentGeometries = value; }
    }


    public Diff Diff
    {
        get { return diff; }
        set { diff = value; }
    }


    public Diff Run(IDocumentGeometry[] documentGeometriesExternal, IDocumentGeometry[] documentGeometriesInternal, HashSet<Guid> idsExternal, HashSet<Guid> idsInternal)
    {
        externalIds = idsExternal;
        internalIds = idsInternal;
        // The counts are taken before ExceptWith shrinks the sets, because the unchecked totals at
        // the end need the full id counts.
        var lengthExternal = idsExternal.Count;
        var lengthCurrent = idsInternal.Count;
        sameIds = idsInternal.Intersect(idsExternal).ToHashSet();
        internalIds.ExceptWith(sameIds);
        externalIds.ExceptWith(sameIds);
        Diff = new Diff();
        AddSameIdGeometries(documentGeometriesExternal, documentGeometriesInternal);
        // Drops every geometry whose id was shared, including one whose partner had no geometry on
        // the other side.
        var remainingExternal = documentGeometriesExternal.Where(a => externalIds.Contains(a.Id)).ToArray();
        var remainingInternal = documentGeometriesInternal.Where(a => internalIds.Contains(a.Id)).ToArray();
        DocumentGeometries =  Common.ConcatenateArrays(remainingExternal, remainingInternal);
        var clusters = new ClusterByDescriptorCreator(DocumentGeometries).ClustersByDescriptor;
        var grouper = new TransformGrouper();
        grouper.GroupByMatches(DocumentGeometries, clusters);
        AddExternalOnlyAndUnmatched(grouper.ExternalOnly, grouper.Unmatched);
        AddUniqueMatches(grouper.UniqueMatches);
        AddAmbiguousMatches(grouper.AmbiguousMatches);
        // Ids without a geometry count as unchecked: for example, 10 external ids and 8 external
        // geometries give 2.
        Diff.UnCheckedInExternal = lengthExternal - documentGeometriesExternal.Length;
        Diff.UnCheckedInCurrent = lengthCurrent - documentGeometriesInternal.Length;
        return Diff;
    }


    /// <summary>
    /// A shared id without a geometry on one side is left out; Run counts it as unchecked.
    /// </summary>
    private void AddSameIdGeometries(IDocumentGeometry[] external, IDocumentGeometry[] internals)
    {
        var doSameFromAlien = sameIds.ToList();

        for (var i = 0; i < doSameFromAlien.Count; i++)
        {
            var id = doSameFromAlien[i];
            // Each id is found by a linear scan of both arrays, and FirstOrDefault returns null
            // when that side has no geometry with the id.
            var incFromAlien = external.FirstOrDefault(a => a.Id == id);
            var incFromCurrent = internals.FirstOrDefault(a => a.Id == id);

            if (incFromAlien == null || incFromCurrent == null)
            {
                continue;
            }

            AddOneToOneCluster(incFromAlien, incFromCurrent);
        }
    }


    private void AddAmbiguousMatches(List<ClusterByDescriptor> clusters)
    {
        var pairs = new List<DocumentPair>();
        foreach (var cluster in clusters)
        {
            var pair = CreateDocumentPair(cluster);

            if (pair != null)
            {
                pairs.Add(pair);
            }
        }

        // CreateDocumentPair reduces every cluster, and may already write to Diff, before
        // DiffBuilder sees any of the remaining pairs.
        var diffBuilder = new DiffBuilder(Diff);

        foreach (var pair in pairs)
        {
            diffBuilder.BuildDiff(pair.FirstDocuments, pair.SecondDocuments);
        }
    }


    /// <summary>
    /// Reduces a cluster to the geometries that still need a diff, and returns null when it has
    /// classified every geometry itself.
    /// </summary>
    private DocumentPair CreateDocumentPair(ClusterByDescriptor cluster)
    {
        var clusterGeometries = DocumentGeometries.SelectByIndexes(cluster.GeometryIndexes()).ToList();
        var doExternals = clusterGeometries.Where(a => a.External).ToList();
        var doInternals = clusterGeometries.Where(a => !a.External).ToList();
        var pairedInternalIndexes = new HashSet<int>();

        // Pairing is greedy: each external takes the first coincident internal not yet paired, so
        // no internal is paired twice. For example, if E1 and E2 both coincide with I1, E1 takes
        // I1 and E2 can only pair with I2.
        for (var i = 0; i < doExternals.Count; i++)
        {
            var externalGeometry = doExternals[i];

            for (var j = 0; j < doInternals.Count; j++)
            {
                if (pairedInternalIndexes.Contains(j))
                {
                    continue;
                }

                var internalGeometry = doInternals[j];

                if (AreCoincident(externalGeometry, internalGeometry))
                {
                    Diff.UnChanged.Add(externalGeometry.Id);
                    Diff.UnChanged.Add(internalGeometry.Id);
                    pairedInternalIndexes.Add(j);
                    break;
                }
            }
        }

        // The filter checks all of Diff.UnChanged, so it removes the geometries paired above.
        doExternals = doExternals.Where(IsExternalNotUnchanged).ToList();
        doInternals = doInternals.Where(IsInternalNotUnchanged).ToList();

        if (doExternals.None() && doInternals.None())
        {
            return null;
        }

        if (doExternals.Any() && doInternals.None())
        {
            Diff.Removed.AddRange(doExternals.Select(a => a.Id));

            return null;
        }

        if (doInternals.Any() && doExternals.None())
        {
            Diff.Added.AddRange(doInternals.Select(a => a.Id));

            return null;
        }

        // A single leftover on each side is recorded as an inferred isometric transform, without
        // checking that the shapes agree.
        if (doExternals.Count == 1 && doInternals.Count == 1)
        {
            AddInferredIsometric(doExternals[0], doInternals[0]);

            return null;
        }

        // A group larger than Globals.maxGroupSizeDiff, or one containing a point geometry, is
        // split into removed and added instead of being passed on.
        if (Math.Max(doExternals.Count, doInternals.Count) > Globals.maxGroupSizeDiff || doExternals.Any(a => a is DocumentGeometryPoint) || doInternals.Any(a => a is DocumentGeometryPoint))
        {
            Diff.Removed.AddRange(doExternals.Select(a => a.Id));
            Diff.Added.AddRange(doInternals.Select(a => a.Id));

            return null;
        }

        // For example, 3 externals and 2 internals with one coincident pair leave 2 and 1. If 2
        // does not exceed the limit and none of them is a point, this pair goes to DiffBuilder.
        return new DocumentPair(doExternals, doInternals);
    }


    private void AddUniqueMatches(List<ClusterByDescriptor> clusters)
    {
        foreach (var cluster in clusters)
        {
            AddUniqueMatch(cluster);
        }
    }


    private void AddExternalOnlyAndUnmatched(List<ClusterByDescriptor> externals, List<ClusterByDescriptor> internals)
    {
        // Clusters holding only external geometries count as removed, and unmatched clusters count
        // as added.
        Diff.Removed.AddRange(DocumentGeometries.SelectByIndexes(externals.SelectMany(a => a.GeometryIndexes())).Select(a => a.Id));
        Diff.Added.AddRange(DocumentGeometries.SelectByIndexes(internals.SelectMany(a => a.GeometryIndexes())).Select(a => a.Id));
    }


    private void AddUniqueMatch(ClusterByDescriptor cluster)
    {
        var doDocumentGeometries = DocumentGeometries.SelectByIndexes(cluster.GeometryIndexes()).ToList();
        // First throws when the cluster has no geometry on one side, so a unique-match cluster
        // must hold at least one of each; any extra geometries are ignored.
        var incAlien = doDocumentGeometries.First(a => a.External);
        var incCurrent = doDocumentGeometries.First(a => !a.External);
        AddOneToOneCluster(incAlien, incCurrent);
    }


    /// <summary>
    /// Tests run from strictest to loosest: coincident, isometric, uniformly scaled, and otherwise
    /// changed. Equal ids, as in pairs from the shared-id step, go to the plain lists, and
    /// differing ids go to the inferred ones.
    /// </summary>
    public void AddOneToOneCluster(IDocumentGeometry documentGeometryA, IDocumentGeometry documentGeometryB)
    {
        if (AreCoincident(documentGeometryA, documentGeometryB))
        {
            Diff.UnChanged.AddRange(new[] { documentGeometryA.Id, documentGeometryB.Id });

            return;
        }

        // Builds a plane-to-plane transform between planes fitted to each side's descriptor
        // points; a Changed entry keeps this transform.
        var doRhinoTransform = GetTransform(documentGeometryA, documentGeometryB);
        var diffTransform = new DiffTransform(documentGeometryA.Id, documentGeometryB.Id, doRhinoTransform);

        if (documentGeometryA.EqualsIsometrically(documentGeometryB).Same)
        {
            if (documentGeometryA.Id == documentGeometryB.Id)
            {
                Diff.IsometricallyTransformed.Add(diffTransform);

                return;
            }

            Diff.InferredIsometricallyTransformed.Add(diffTransform);

            return;
        }

        var match = documentGeometryA.EqualsUniformlyScaled(documentGeometryB);

        if (match.Same)
        {
            // The scale factor is the reciprocal of match.Scale, so a Scale of 2 scales by 0.5.
            doRhinoTransform = GetScaledTransform(documentGeometryA, documentGeometryB, 1d / match.Scale);
            diffTransform = new DiffTransform(documentGeometryA.Id, documentGeometryB.Id, doRhinoTransform);

            if (documentGeometryA.Id == documentGeometryB.Id)
            {
                Diff.UniformlyScaledTransformed.Add(diffTransform);

                return;
            }

            Diff.InferredUniformlyScaledTransformed.Add(diffTransform);

            return;
        }

        Diff.Changed.Add(diffTransform);
    }


    private void AddInferredIsometric(IDocumentGeometry a, IDocumentGeometry b)
    {
        var doRhinoTransform = GetTransform(a, b);
        var diffTransform = new DiffTransform(a.Id, b.Id, doRhinoTransform);
        Diff.InferredIsometricallyTransformed.Add(diffTransform);
    }


    private static Transform GetTransform(IDocumentGeometry a, IDocumentGeometry b)
    {
        var doPlaneA = PointDescriptors.FitPlane(a.DescriptorPoints, out _);
        var doPlaneB = PointDescriptors.FitPlane(b.DescriptorPoints, out _);

        return Transform.PlaneToPlane(doPlaneA, doPlaneB);
    }


    private static Transform GetScaledTransform(IDocumentGeometry a, IDocumentGeometry b, double d)
    {
        var doPlaneA = PointDescriptors.FitPlane(a.DescriptorPoints, out _);
        var doPlaneB = PointDescriptors.FitPlane(b.DescriptorPoints, out _);
        var scale = Transform.Scale(doPlaneB.Origin, d);
        var planeToPlane = Transform.PlaneToPlane(doPlaneA, doPlaneB);

        // Rhino applies the right operand first: plane A is moved onto plane B, and the result is
        // then scaled about B's fitted origin.
        return scale * planeToPlane;
    }


    /// <summary>
    /// Compares points pairwise by index, so the order of the points matters. Different point
    /// counts are never coincident.
    /// </summary>
    private static bool AreCoincident(IDocumentGeometry a, IDocumentGeometry b)
    {
        if (a.DescriptorPoints.Length != b.DescriptorPoints.Length)
        {
            return false;
        }

        for (var i = 0; i < a.DescriptorPoints.Length; i++)
        {
            var pointA = a.DescriptorPoints[i];
            var pointB = b.DescriptorPoints[i];

            // Each point pair must lie within Globals.absoluteTolerance; a single pair outside it
            // makes the geometries not coincident.
            if (pointA.DistanceTo(pointB) > Globals.absoluteTolerance)
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Diff.UnChanged holds ids from every step so far, including the shared-id step.
    /// </summary>
    private bool IsExternalNotUnchanged(IDocumentGeometry a)
    {
        return !Diff.UnChanged.Contains(a.Id);
    }


    private bool IsInternalNotUnchanged(IDocumentGeometry a)
    {
        return !Diff.UnChanged.Contains(a.Id);
    }
}
