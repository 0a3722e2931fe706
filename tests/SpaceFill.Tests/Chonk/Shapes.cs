/*
 * Test helpers that build polygons and block instances, each with a new random id, so tests can
 * compare geometry without sharing identity; assertion and progress-recording helpers sit
 * alongside.
 */
using Chonk.DocumentGeometries;
using Rhino.Geometry;
using Xunit;

namespace SpaceFill.Tests.Chonk;

/// <summary>
/// Builds the document geometries the Chonk tests compare.
/// </summary>
internal static class Shapes
{
    internal static Point3d P(double x, double y, double z = 0) => new(x, y, z);

    internal static DocumentGeometryPolygon Poly(params Point3d[] points) => new(points, Guid.NewGuid());

    /// <summary>
    /// Corners run counterclockwise from (x, y): Rect(2, 3) gives (2,3), (3,3), (3,4), (2,4).
    /// </summary>
    internal static DocumentGeometryPolygon Rect(double x, double y, double w = 1, double h = 1) =>
        Poly(P(x, y), P(x + w, y), P(x + w, y + h), P(x, y + h));

    /// <summary>
    /// Right triangle with a leg of 1 along x and a leg of 2 along y, corner at (x, y).
    /// </summary>
    internal static DocumentGeometryPolygon Tri(double x, double y) => Poly(P(x, y), P(x + 1, y), P(x, y + 2));

    /// <summary>
    /// A block's four points as the converter gives them: location, hand tip, facing tip, normal tip.
    /// </summary>
    internal static Point3d[] Frame(Point3d o, Vector3d hand, Vector3d facing) =>
        new[] { o, o + hand, o + facing, o + Vector3d.CrossProduct(hand, facing) };

    internal static DocumentGeometryBlockInstance Block(string name, Point3d[] points) => new(points, Guid.NewGuid(), name);

    internal static Point3d[] Map(this Point3d[] points, Func<Point3d, Point3d> map) => points.Select(map).ToArray();

    /// <summary>
    /// Passes when the points lie within 1e-6 of each other by Euclidean distance.
    /// </summary>
    internal static void Near(Point3d expected, Point3d actual) =>
        Assert.True(expected.DistanceTo(actual) < 1e-6, $"{expected} != {actual}");

    /// <summary>
    /// Keeps every reported value in arrival order, duplicates included.
    /// </summary>
    internal sealed class Recorder : IProgress<int>
    {
        internal List<int> Values { get; } = new();
        public void Report(int value) => Values.Add(value);
    }
}
