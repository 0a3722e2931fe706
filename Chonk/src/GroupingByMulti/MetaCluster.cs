/*
 * Finds the other instances of an input set of geometries in the document and returns each as a
 * Cluster whose indexes line up with the input positions. Create repeatedly builds one candidate
 * in a fresh ClusterState, taking for each input position the first unused geometry from that
 * position's descriptor cluster that passes a geometric check against those already chosen.
 * Complete candidates become Clusters; a partial one bars its first geometry as a starting choice.
 * The checks also settle the mirror flag.
 */
using System.Collections.Generic;
using System.Linq;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Chonk.Matching;
using Rhino.Geometry;
using Utils;

namespace Chonk.GroupingByMulti;

public class MetaCluster
{
    private readonly ClusterByDescriptorCreator clusterByDescriptor;
    private readonly Point3d[][] transformedDescriptorPoints;
    /// <summary>
    /// Descriptor cluster index per input position; TryGetValidMatchByDescriptor fills positions in
    /// this order.
    /// </summary>
    private readonly int[] inputClusterIndexes;

    public MetaCluster(ClusterByDescriptorCreator clusterByDescriptor)
    {
        this.clusterByDescriptor = clusterByDescriptor;

        transformedDescriptorPoints = clusterByDescriptor.Input.GetGeometryPoints();

        inputClusterIndexes = clusterByDescriptor.MapToClusterIndexes(clusterByDescriptor.Input.InputGeometryIndexes).ToArray();
    }

    /// <summary>
    /// Ends because each round either accepts a full Cluster, whose geometries then stop being
    /// candidates, or excludes one more starting geometry, shrinking position 0's pool until some
    /// position runs out. Position 0 always accepts its first candidate, so GetIndexes()[0] exists.
    /// </summary>
    public List<Cluster> Create()
    {
        List<Cluster> clusters = new List<Cluster>();
        HashSet<int> excludedIndexes = new HashSet<int>();

        while (TryGetValidMatchByDescriptor(clusters, out ClusterState bestMatch, excludedIndexes))
        {
            // E.g. three input geometries need three accepted indexes for a full match.
            if (bestMatch.GetIndexes().Count == clusterByDescriptor.Input.InputGeometryIndexes.Length)
            {
                clusters.Add(new Cluster(bestMatch.GetIndexes(), bestMatch.GetMirrorState()));
            }
            else
            {
                // Only the start is barred, so this attempt's other geometries can still fill
                // later positions of another match.
                excludedIndexes.Add(bestMatch.GetIndexes()[0]);
            }
        }

        return clusters;
    }


    /// <summary>
    /// Returns false when there is no input position or some input position has no unused
    /// candidate left, which ends Create; a position where no candidate fits stops the loop early
    /// and returns a partial match.
    /// </summary>
    private bool TryGetValidMatchByDescriptor(List<Cluster> clusters, out ClusterState bestMatch, HashSet<int> excludedIndexes)
    {
        bestMatch = new ClusterState();
        if (inputClusterIndexes.None()) return false;

        //the IndexOf(geometryPlace) are the cluster indexes, we need to covert it to geoemtry indexes
        for (int i = 0; i < inputClusterIndexes.Length; i++)
        {
            var indexOfMatchs = GetIndexOfPossibleMatchs(i, clusters, bestMatch, excludedIndexes);
            MatchByDescriptor[] matchs = indexOfMatchs.ToArray();
            if (matchs.None()) return false;
            if (!TryGetBestMatch(matchs, bestMatch)) break;
        }

        return true;
    }


    private IEnumerable<MatchByDescriptor> GetIndexOfPossibleMatchs(int index, List<Cluster> clusters, ClusterState bestMatch, HashSet<int> excludedIndexes)
    {
        int clusterIndex = inputClusterIndexes[index];
        HashSet<int> markedAsUsed = GetAlreadyUsedIndex(index, clusters, bestMatch, excludedIndexes);
        return clusterByDescriptor.ClustersByDescriptor[clusterIndex].MatchByDescriptors
            .Where(v => !markedAsUsed.Contains(v.GeometryIndex));
    }

    /// <summary>
    /// Bars the input's own geometries, accepted clusters and the match in progress; excluded
    /// starts are barred only at position 0.
    /// </summary>
    private HashSet<int> GetAlreadyUsedIndex(int index, List<Cluster> clusters, ClusterState bestMatch, HashSet<int> excludedIndexes)
    {
        HashSet<int> markedAsUsed = new HashSet<int>();
        markedAsUsed.UnionWith(clusterByDescriptor.Input.InputGeometryIndexes);
        markedAsUsed.UnionWith(clusters.SelectMany(v => v.Indexes));
        markedAsUsed.UnionWith(bestMatch.GetIndexes());

        if (index == 0)
            markedAsUsed.UnionWith(excludedIndexes);

        return markedAsUsed;
    }


    private bool TryGetBestMatch(MatchByDescriptor[] matchByDescriptors, ClusterState bestMatch)
    {
        foreach (var match in matchByDescriptors)
        {
            if (CanAddToCluster(bestMatch, match))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Appends the candidate tentatively and refits the plane over all chosen geometries'
    /// descriptor points, unless an accepted step already recorded mirror-required, which freezes
    /// the stored plane. On success the plane and flag are kept and the first geometry seeds the
    /// mirror state from RelativeReflection; on failure the index is removed, leaving the state as
    /// before.
    /// </summary>
    private bool CanAddToCluster(ClusterState bestMatch, MatchByDescriptor match)
    {
        bestMatch.GetIndexes().Add(match.GeometryIndex);
        
        Plane cPlane = bestMatch.GetPlane();
        bool cIsMirrorRequired = bestMatch.GetMirrored();
        if (!bestMatch.GetMirrored())
        {
            cPlane = PointDescriptors.FitPlane(bestMatch.GetIndexes().Select(v 
                => clusterByDescriptor.Input.GeometriesDocument[v]).Select(v 
                => v.DescriptorPoints).ToFlattenedArray(), out cIsMirrorRequired);

        }

        bool validMatch = CanAddToCluster(bestMatch, cIsMirrorRequired, cPlane);
        if (validMatch)
        {
            bestMatch.SetPlane(cPlane);
            bestMatch.SetMirrored(cIsMirrorRequired);

            if (bestMatch.GetIndexes().Count == 1)
                bestMatch.SetMirrorState(match.RelativeReflection);
        }
        else
        {
            bestMatch.GetIndexes().RemoveLast();
        }

        return validMatch;
    }

    /// <summary>
    /// A fit needing no mirror is checked by distances, one needing it point by point in the plane.
    /// </summary>
    private bool CanAddToCluster(ClusterState bestMatch, bool mirrorRequired, Plane plane)
    {
        //Only one from cluster so can be added without any other validation
        if (bestMatch.GetIndexes().Count == 1) return true;
        if (!mirrorRequired) return ValidateShowingFlippedPlaneWithDirectionX(bestMatch.GetIndexes());
        return ValidateUsingPlane(bestMatch, plane);
    }

    /// <summary>
    /// The newest candidate's first and last descriptor points must lie as far from the first
    /// candidate's first point as the input geometry at the same position lies from the first input
    /// geometry's first point, e.g. input distances 5 and 7 require candidate distances 5 and 7
    /// within tolerance.
    /// </summary>
    private bool ValidateShowingFlippedPlaneWithDirectionX(List<int> bestMatch)
    {
        Point3d basePoint = clusterByDescriptor.Input.GeometriesDocument[clusterByDescriptor.Input.InputGeometryIndexes[0]].DescriptorPoints[0];
        double distanceToBasePoint0 =  clusterByDescriptor.Input.GeometriesDocument[clusterByDescriptor.Input.InputGeometryIndexes[bestMatch.IndexOfLastElement()]].DescriptorPoints[0].DistanceTo(basePoint);
        double distanceToBasePoint1 =  clusterByDescriptor.Input.GeometriesDocument[clusterByDescriptor.Input.InputGeometryIndexes[bestMatch.IndexOfLastElement()]].DescriptorPoints.Last().DistanceTo(basePoint);


        int previousInputIndex = bestMatch.Last();
        Point3d[] descriptorPoints = clusterByDescriptor.Input.GeometriesDocument[previousInputIndex].DescriptorPoints;

        Point3d cBasePoint = clusterByDescriptor.Input.GeometriesDocument[bestMatch[0]].DescriptorPoints[0];
        double cDistanceToBasePoint0 = descriptorPoints[0].DistanceTo(cBasePoint);
        double cDistanceToBasePoint1 = descriptorPoints.Last().DistanceTo(cBasePoint);
        bool valid0 = Common.AlmostEquals(distanceToBasePoint0, cDistanceToBasePoint0);
        bool valid1 = Common.AlmostEquals(distanceToBasePoint1, cDistanceToBasePoint1);

        return valid0 && valid1;
    }


    /// <summary>
    /// The first passing mirror case wins; the state is only fixed when a remapped point lies off
    /// the plane, since with all Z at zero negating Z changes nothing and both cases pass.
    /// </summary>
    private bool ValidateUsingPlane(ClusterState bestMatch, Plane plane)
    {
        Point3d[] descriptorPoints = clusterByDescriptor.Input.GeometriesDocument[bestMatch.GetIndexes().Last()].DescriptorPoints;
        Point3d[] transformedPoints = transformedDescriptorPoints[bestMatch.GetIndexes().IndexOfLastElement()];

        foreach (var mirror in GetCaseMirror(bestMatch))
        {
            if (TryGetPoints(transformedPoints, plane, descriptorPoints, mirror, out bool anyBasePointToChange))
            {
                if (anyBasePointToChange)
                {
                    bestMatch.SetMirrorState(mirror);
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Undecided: try unmirrored, then mirrored.
    /// </summary>
    private bool[] GetCaseMirror(ClusterState bestMatch)
        => bestMatch.GetMirrorState() == null ? new bool[] { false, true } : new bool[] { bestMatch.GetMirrorState().Value };




    /// <summary>
    /// Compares point i with input point i within Globals.absoluteTolerance, so both arrays must
    /// list corresponding points in order and the input one must be at least as long; the first
    /// mismatch fails.
    /// </summary>
    private static bool TryGetPoints(Point3d[] transformedPoints, Plane plane, Point3d[] geoDescriptorPoints, bool mirror, out bool anyBasePointToChange)
    {
        anyBasePointToChange = false;

        for (int i = 0; i < geoDescriptorPoints.Length; i++)
        {
            Point3d baseInput = geoDescriptorPoints[i];
            Point3d transformedPoint = PointDescriptors.RemapToPlane(plane, baseInput);

            SetChangesIfSomeZIsNotZero(ref anyBasePointToChange, transformedPoint);

            Point3d otherPoint = transformedPoints[i];
            
            if (mirror) otherPoint.Z = -otherPoint.Z; // Switch Z because of mirror

            if (!transformedPoint.EpsilonEquals(otherPoint, Globals.absoluteTolerance))
                return false;
        }

        return true;
    }

    private static void SetChangesIfSomeZIsNotZero(ref bool anyBasePointPlaneToChange, Point3d transformedBase)
    {
        if (!Common.EqualDoubles(transformedBase.Z, 0, Globals.absoluteTolerance))
            anyBasePointPlaneToChange = true;
    }
}
