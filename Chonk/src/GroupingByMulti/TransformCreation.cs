/*
 * Builds Rhino transforms that carry an input instance onto its other matched instances, or one
 * geometry onto another, by mapping between planes fitted to their descriptor points and
 * reflecting in the target plane where the match calls for it.
 */
using System.Collections.Generic;
using System.Linq;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Chonk.Matching;
using Rhino.Geometry;
using Utils;

namespace Chonk.GroupingByMulti;

public class TransformCreation
{
    /// <summary>
    /// Lazy: the base plane is fitted and shifted only when enumeration begins. Shifting by
    /// −basePoint moves the origin, e.g. origin (10,2,0) with base point (10,0,0) becomes (0,2,0).
    /// </summary>
    public static IEnumerable<Transform> CreateTransforms(ClusterByDescriptorCreator input, List<Cluster> otherInstances, Point3d basePoint)
    {
        Plane plane = PointDescriptors.FitPlane(input.Input.GeometriesDocument
            .SelectByIndexes(input.Input.InputGeometryIndexes)
            .SelectMany(v => v.DescriptorPoints)
            .ToArray(), out bool _);
        
        plane.Translate(new Vector3d(-basePoint));
        foreach (Cluster cluster in otherInstances)
        {
            yield return CreateTransforms(input, plane, cluster);
        }
    }

    public static Transform CreateSingleTransform(IDocumentGeometry a, IDocumentGeometry b, Match match)
    {
        Plane p0 = GetPlane(a.DescriptorPoints);
        Plane p1 = GetPlane(b.DescriptorPoints);

        Transform t = Transform.PlaneToPlane(p0, p1);

        if (match.Mirror != null)
            if (match.Mirror.Value)
                t = Transform.Mirror(p1) * t;

        return t;
    }

    private static Transform CreateTransforms(ClusterByDescriptorCreator input, Plane basePlaneAtTheOrigin, Cluster cluster)
    {
        Plane newPlane = PointDescriptors.FitPlane(input.Input.GeometriesDocument.SelectByIndexes(cluster.Indexes)
            .SelectMany(v => v.DescriptorPoints)
            .ToArray(), out bool _);

        Transform transform = Transform.PlaneToPlane(basePlaneAtTheOrigin, newPlane);
        // A null mirror counts as no mirror; the reflection across the target plane is applied
        // after the plane mapping.
        if (cluster.Mirror.GetValueOrDefault())
            transform = Transform.Mirror(newPlane) * transform;

        return transform;
    }

    public static Plane GetPlane(Point3d[] points)
    {
        return PointDescriptors.FitPlane(points, out bool _);
    }
}
