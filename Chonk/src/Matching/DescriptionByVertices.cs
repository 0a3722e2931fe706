/*
 * Turns a point set into a Descriptor whose numbers, for the same point order, stay the same when
 * the set is moved or rotated, and compares two descriptors either within a tolerance or after a
 * uniform scale. The independent points are the first point, the first point distinct from it and
 * the first point off the line through those two. Their count picks an empty, line, planar or
 * spatial descriptor; planar and spatial ones hold coordinates in the plane through the
 * independent points. Spatial descriptors are compared by MatchDescriptors, which also accepts a
 * mirror image. FitPlane and GetDescriptorPointSets instead put several geometries' points into
 * one shared plane, and Utils exposes creation and matching outside the namespace.
 */
using System.Collections.Generic;
using System.Linq;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Rhino.Geometry;
using Utils;

namespace Chonk.Matching
{
    internal static class PointDescriptors
    {
        private const int ValuesPerPoint = 3; // A descriptor contains 3 numbers per point, which are the flattened coordinates.

        internal static Descriptor CreateDescriptor(Point3d[] points)
        {
            // Exactly two points yield their distance alone with indices 0 and 1, for example
            // (0,0,0) and (3,4,0) give [5]; zero points fall through to the independent path,
            // which also returns an Empty descriptor.
            switch (points.Length)
            {
                case 1: return new();
                case 2: return new( new[] {points[0].DistanceTo(points[1])}, DescriptorKind.Line, new() { 0,1});
            }

            return CreateIndependentDescriptor(points);
        }
        internal static Descriptor CreateAlignedDescriptor(Point3d[] points)
        {
            var indices = FindIndependentPointIndices(points);

            // With three independent points the result is always Planar with X and Y per point, so
            // any offset of a point from that plane is dropped without the test
            // CreatePlaneDescriptor makes.
            if(indices.Count == 3)
            {
                return  new(GetPlanarCoordinates(new(points[0], points[indices[1]], points[indices[2]]), points), DescriptorKind.Planar, indices);
            }

            // Only the one or two independent points are passed on, so the returned indices refer
            // to that reduced set, not to the input.
            return CreateDescriptor(points.SelectByIndexes(indices).ToArray());
        }

        private static Descriptor CreateIndependentDescriptor(Point3d[] points)
        {
            var indices = FindIndependentPointIndices(points);

            switch (indices.Count)
            {
                case 1: return new();
                // For a collinear set, each point after the first is stored as its signed distance
                // from the first point along the line through the first two distinct points, so
                // the second independent point gets the distance between the two.
                case 2: return new(GetLineParameters(points, indices[0], indices[1]), DescriptorKind.Line, indices.Take(2).ToList());
            }

            // The plane's origin is the first point, its X axis runs toward the second independent
            // point and its Y axis leans toward the third, which fixes every coordinate regardless
            // of where the set sits in space.
            return CreatePlaneDescriptor(
                new(points[0], points[indices[1]], points[indices[2]]),
                points, indices.Take(3).ToList());
        }

        private static Descriptor CreatePlaneDescriptor(Plane plane, Point3d[] points, List<int> indices)
        {
            // Every point is tested, not only the three that span the plane; a single point
            // farther than the tolerance switches the whole descriptor to three values per point.
            var isPlanar = true;

            for(var index = 0; index < points.Length;index++)
            {
                var distance = plane.DistanceTo(points[index]);

                if(!Common.EqualDoubles(distance, 0, Globals.absoluteTolerance))
                {
                    isPlanar = false;
                }
            }

            // Example: four coplanar points give 8 values, X then Y for each point in input order;
            // if one is off the plane they give 12 values.
            var valuesPerPoint = isPlanar ? 2 : 3;
            var values = new double[points.Length * valuesPerPoint];

            for(var index = 0; index < points.Length;index++)
            {
                var remapped = RemapToPlane(plane, points[index]);
                var offset = index * valuesPerPoint;
                values[offset] = remapped.X;  values[offset +1] = remapped.Y;
                if(!isPlanar)
                {
                    values[offset +2] = remapped.Z;
                }
            }

            if(isPlanar)
            {
                return new(values, DescriptorKind.Planar, indices);
            }

            return new(values, DescriptorKind.Spatial, indices);
        }

        private static double[] GetPlanarCoordinates(Plane plane, Point3d[] points)
        {
            // Keeps X and Y only, whatever each point's distance from the plane.
            var values = new double[points.Length * 2];

            for(var index = 0; index < points.Length;index++)
            {
                var remapped = RemapToPlane(plane, points[index]);
                var offset = index * 2;
                values[offset] = remapped.X; values[offset +1] = remapped.Y;
            }

            return values;
        }

        private static double[] GetLineParameters(Point3d[] points, int startIndex, int endIndex)
        {
            var line = new Line(points[startIndex], points[endIndex]);
            // The first point is left out because its distance is always 0.
            var parameters = new double[points.Length -1];

            for(var index = 1; index < points.Length;index++)
            {
                // ClosestParameter is measured on the unbounded line, so multiplying by the
                // segment length gives a signed distance. Example: start (0,0,0), end (2,0,0) and
                // point (5,0,0) give parameter 2.5 and value 5, while (-1,0,0) gives -1.
                parameters[index -1] = line.ClosestParameter(points[index]) * line.Length;
            }

            return parameters;
        }

        private static List<int> FindIndependentPointIndices(Point3d[] points)
        {
            // Index 0 is taken first; the scan then adds the first point not within tolerance of
            // it and, after that, the first point farther than tolerance from the unbounded line
            // through those two, stopping at three. Example: (0,0,0), (0,0,0), (1,0,0), (2,0,0),
            // (2,1,0) give [0, 2, 4].
            var indices = Common.ListFromSingleElement(0);
            var index = 1;
            // Placeholder only; the second case is reached only after the first case has replaced
            // it with the line through the first two independent points.
            var line = new Line();

            for(; index < points.Length &&indices.Count < 3; index++)
            {
                var point = points[index];

                switch(indices.Count)
                {
                    case 1:
                        var first = points[indices[0]];

                        if(!point.EpsilonEquals(first, Globals.absoluteTolerance))
                        {
                            indices.Add(index);
                            line = new(first, point);
                        }
                     break;
                    case 2:
                        if(line.DistanceTo(point, false) > Globals.absoluteTolerance)
                        {
                            indices.Add(index);
                        }
                     break;
                }
            }

            return indices;
        }

        internal static Plane FitPlane(Point3d[] points, out bool isValid)
        {
            // isValid becomes true only when a third point off the line through the first two
            // distinct points is found; two points still give a plane through the first, with its
            // normal along the second minus the first.
            isValid = false;

            if(points.Length == 0)
            {
                return Plane.WorldXY;
            }

            if(points.Length == 1)
            {
                var plane = Plane.WorldXY; plane.Origin = points[0]; return plane;
            }

            if(points.Length == 2)
            {
                return new(points[0], points[1] -points[0]);
            }

            var origin = points[0];
            var secondIndex = 1;

            // Looks for the first point distinct from the origin; isValid here only marks that one
            // was found and is reset below if no later point leaves the line.
            for(; secondIndex <= points.Length -1;secondIndex++)
            {
                if(!points[secondIndex].EpsilonEquals(origin, Globals.absoluteTolerance))
                {
                    isValid = true;
                    break;
                }
            }

            if(!isValid)
            {
                return Plane.WorldXY;
            }

            var second = points[secondIndex];
            var line = new Line(origin, second);

            for(var index = secondIndex + 1; index < points.Length;index++)
            {
                var point = points[index];

                // ClosestPoint with false uses the unbounded line, so a point beyond the segment
                // on the same line still counts as collinear.
                if(!line.ClosestPoint(point, false).EpsilonEquals(point, Globals.absoluteTolerance))
                {
                    return new(origin, second, point);
                }
            }

            isValid = false;
            return Plane.WorldXY;
        }

        internal static Point3d RemapToPlane(Plane plane, Point3d point)
        {
            // Plane is a struct passed by value, so the caller's plane is not changed; the result
            // gives X and Y along the plane's axes and Z along its normal, and the bool result of
            // the remap is ignored.
            plane.RemapToPlaneSpace(point, out var remapped); return remapped;
        }

        private static Point3d[] RemapAllToPlane(Plane plane, Point3d[] points)
        {
            var remapped = new Point3d[points.Length];

            for(var index = 0; index < points.Length;index++)
            {
                remapped[index] = RemapToPlane(plane, points[index]);
            }

            return remapped;
        }

        private static Point3d[][] RemapSetsToPlane(Point3d[][] pointSets, Plane plane)
        {
            var remapped = new Point3d[pointSets.Length][];

            for(var index = 0; index < pointSets.Length;index++)
            {
                remapped[index] = RemapAllToPlane(plane, pointSets[index]);
            }

            return remapped;
        }

        internal static Point3d[][] GetDescriptorPointSets(IDocumentGeometry[] geometries)
        {
            // All geometries share one plane fitted to every set's points together. isValid is
            // ignored, so when all points are collinear or coincident the sets are remapped to
            // WorldXY, which leaves them in world coordinates.
            var pointSets = geometries.Select(geometry => geometry.DescriptorPoints).ToArray();
            var plane = FitPlane(pointSets.ToFlattenedArray(), out _);
            return RemapSetsToPlane(pointSets, plane);
        }

        /// <summary>
        /// Compares X and Y directly and Z up to sign. The first Z that matches only when negated
        /// fixes the set as mirrored, and every later Z must then match negated too; the first Z
        /// that matches only directly fixes it as not mirrored, and every later Z must then match
        /// directly.
        /// </summary>
        internal static Match MatchDescriptors(double[] descriptorA, double[] descriptorB, double tolerance)
        {
            // Any values left over after the last whole group of 3 are ignored. Descriptors of
            // different lengths never match.
            if(descriptorA.Length != descriptorB.Length)
            {
                return new();
            }

            var pointCount = descriptorA.Length / ValuesPerPoint;
            var mirrored = false;
            var direct = false;

            for(var index = 0; index < pointCount;index++)
            {
                var offset = index * ValuesPerPoint;
                if(!Common.EqualDoubles(descriptorA[offset], descriptorB[offset], tolerance))
                {
                    return new();
                }

                if(!Common.EqualDoubles(descriptorA[offset + 1], descriptorB[offset + 1], tolerance))
                {
                    return new();
                }

                var valueA = descriptorA[offset + 2];
                var valueB = descriptorB[offset + 2];

                if(mirrored)
                {
                    if(!Common.EqualDoubles(valueA, -valueB, tolerance))
                    {
                        return new();
                    }
                }
                else
                {
                    if(!Common.EqualDoubles(valueA, valueB, tolerance))
                    {
                        if(!direct && Common.EqualDoubles(valueA, -valueB, tolerance))
                        {
                            mirrored = true;
                        }
                        else
                        {
                            return new();
                        }
                    }
                    else if(!Common.EqualDoubles(valueA, -valueB, tolerance))
                    {
                        direct = true;
                    }
                }
            }

            // Mirrored is true only if some Z matched by negation alone.
            return new(true, mirrored);
        }

    }
    /// <summary>
    /// Holds a descriptor's flattened values, its kind and the indices of its independent points.
    /// The parameterless constructor leaves values and indices null, so an Empty descriptor has
    /// neither.
    /// </summary>
    internal class Descriptor
    {
        private readonly double[] values;
        internal double[] GetValues() => values;
        private readonly DescriptorKind kind;
        internal DescriptorKind GetKind() => kind;
        private readonly List<int> indices;
        internal List<int> GetIndices() => indices;

        internal Descriptor(double[] values, DescriptorKind kind, List<int> indices)
        {
            this.values = values;
            this.kind = kind;
            this.indices = indices;
        }

        internal Descriptor()
        {
            kind = DescriptorKind.Empty;
        }

        internal Match MatchValues(Descriptor other, double tolerance)
        {
            // Descriptors of different kinds never match. Line and Planar values are compared one
            // by one within the tolerance; Spatial ones go through MatchDescriptors, which also
            // accepts a mirror in Z.
            if(GetKind() != other.GetKind())
            {
                return new();
            }

            switch(GetKind())
            {
                case DescriptorKind.Empty:
                    return new(true);
                case DescriptorKind.Line:
                    return new(GetValues().SameWithSameLength(other.GetValues(), Common.EqualDoubles, tolerance));
                case DescriptorKind.Planar:
                    return new(GetValues().SameWithSameLength(other.GetValues(), Common.EqualDoubles, tolerance));
            }

            return PointDescriptors.MatchDescriptors(GetValues(), other.GetValues(), tolerance);
        }

        internal Match MatchScaled(Descriptor other)
        {
            // The scale multiplies other's values to reach this one's and comes from a single
            // value of each; the comparison after scaling uses the global absolute tolerance
            // rather than a passed one.
            if(GetKind() != other.GetKind())
            {
                return new();
            }

            double scale;
            double[] scaledValues;

            switch(GetKind())
            {
                case DescriptorKind.Empty:
                    return new(true, scale: 1);
                case DescriptorKind.Line:
                    // Line descriptors hold distances along the line, the second point's first, so
                    // the scale is the ratio of the two first values. A zero value in other divides
                    // by zero.
                    scale = GetValues()[0] / other.GetValues()[0];
                    scaledValues = VectorScaling.Scale(other.GetValues(), scale);
                    return new(GetValues().SameWithSameLength(scaledValues, Common.EqualDoubles, Globals.absoluteTolerance), scale: scale);
                case DescriptorKind.Planar:
                    // Values are stored in point order, two per point, so this is the X of the
                    // second independent point. That point lies on the plane's X axis, so its X
                    // equals its distance from the first point. Example: 4 here and 2 in other
                    // give scale 2, and other's values are doubled before comparing.
                    scale = GetValues()[GetIndices()[1] *2] / other.GetValues()[other.GetIndices()[1] *2];
                    scaledValues = VectorScaling.Scale(other.GetValues(), scale);
                    return new(GetValues().Same(scaledValues, Common.EqualDoubles, Globals.absoluteTolerance), scale: scale);
            }

            // Same ratio as the planar case with three values per point; the scaled values still
            // go through MatchDescriptors, so a mirror is accepted.
            scale = GetValues()[GetIndices()[1] *3] / other.GetValues()[other.GetIndices()[1] *3];
            scaledValues = VectorScaling.Scale(other.GetValues(), scale);
            var match = PointDescriptors.MatchDescriptors(GetValues(), scaledValues, Globals.absoluteTolerance); match.Scale = scale;
            return match;
        }
    }

    /// <summary>
    /// Chosen from the count of independent points: only the first gives Empty, two give Line, and
    /// three give Planar, or Spatial when some point leaves their plane; exactly two input points
    /// give Line directly.
    /// </summary>
    internal enum DescriptorKind
    {
        Empty = 0,
        Line = 1,
        Planar = 2,
        Spatial = 3
    }
}

namespace Chonk.Descriptors.SpaceCoordinates
{
    public static class Utils
    {
        public static Match FindMatch(Point3d[] pointsGeometryA, Point3d[] pointsGeometryB, double tolerance)
        {
            var a = Matching.PointDescriptors.CreateDescriptor(pointsGeometryA);
            var b = Matching.PointDescriptors.CreateDescriptor(pointsGeometryB);
            return a.MatchValues(b, tolerance);
        }

        /// <summary>
        /// Raw arrays are read as three values per point, as for a Spatial descriptor.
        /// </summary>
        public static Match FindMatch(double[] descriptorA, double[] descriptorB, double tolerance)
        {
            return Matching.PointDescriptors.MatchDescriptors(descriptorA, descriptorB, tolerance);
        }

        public static double[] CreateDescriptor(Point3d[] points)
        {
            // An Empty descriptor holds no values, so this returns null for zero or one point or
            // for three or more coincident points.
            return Matching.PointDescriptors.CreateDescriptor(points).GetValues();
        }
    }
}
