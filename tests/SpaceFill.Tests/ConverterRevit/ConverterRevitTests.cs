/*
 * Tests that Revit family instances, rooms, floors, room-separation model lines and element ids
 * become document geometries with the expected descriptor points, data and geometry types. Small
 * static helpers build points, closed boundary loops, rectangles, a chair family instance and a
 * two-loop room, so each fact can assert exact coordinates. Every fact builds its elements fresh
 * and shares no state with the others. The last fact covers the cross-cutting rules: z offsets,
 * mirroring read from the top-most super component, and flipped facing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Chonk;
using Chonk.DocumentGeometries;
using ConverterRevit;
using Rhino.Geometry;
using Xunit;
using Arc = Autodesk.Revit.DB.Arc;
using Curve = Autodesk.Revit.DB.Curve;
using Line = Autodesk.Revit.DB.Line;

namespace SpaceFill.Tests.ConverterRevit;

/// <summary>
/// Revit elements, built with the stand-in, through ConverterRevit's conversions.
/// </summary>
public class ConverterRevitTests
{
    /// <summary>
    /// Plan points default to z = 0, so room and curve outlines lie on the level plane unless a z
    /// is given.
    /// </summary>
    static XYZ P(double x, double y, double z = 0) => new(x, y, z);

    /// <summary>
    /// Each point array becomes one closed loop of line segments; the index (i + 1) % Length joins
    /// the last point back to the first, so a four-corner rectangle gives four segments.
    /// </summary>
    static IList<IList<BoundarySegment>> Loops(params XYZ[][] loops) =>
        loops.Select(l => (IList<BoundarySegment>)l.Select((p, i) => new BoundarySegment(new Line(p, l[(i + 1) % l.Length]))).ToList()).ToList();

    /// <summary>
    /// Corners run counterclockwise from (x0, y0) when x0 &lt; x1 and y0 &lt; y1.
    /// </summary>
    static XYZ[] Rect(double x0, double y0, double x1, double y1) => new[] { P(x0, y0), P(x1, y0), P(x1, y1), P(x0, y1) };

    /// <summary>
    /// Every chair shares family "Chair", type "Oak" and element id 7; only the location varies,
    /// and null is allowed so the no-location case can be tested.
    /// </summary>
    static FamilyInstance Chair(Location? location) =>
        new(new FamilySymbol(new Family { Name = "Chair" }, "Oak")) { Id = new ElementId(7), Location = location };

    static Room Kitchen() => new("Kitchen")
    {
        FinishBoundary = Loops(Rect(0, 0, 4, 2), Rect(1, 0.5, 1.5, 1)),
        CenterBoundary = Loops(Rect(1, 0.5, 1.5, 1), Rect(-0.5, -0.5, 4.5, 2.5)),
    };

    /// <summary>
    /// Arc and circle points come from trigonometry, so exact equality would fail; 1e-9 absorbs
    /// rounding, and the message prints both points.
    /// </summary>
    static void Near(Point3d expected, Point3d actual) => Assert.True(expected.DistanceTo(actual) < 1e-9, $"{expected} != {actual}");

    [Fact]
    public void FamilyInstance_becomes_block_or_curve_by_its_location()
    {
        // Hand (0, 2, 0) is not unit length, but its tip lands at (2, 4, 1), one unit from the
        // location; facing (-1, 0, 0) gives (1, 3, 1) and the normal tip is (2, 3, 2).
        var placed = Chair(new LocationPoint(P(2, 3, 1)));
        placed.HandOrientation = P(0, 2, 0);
        placed.FacingOrientation = P(-1, 0, 0);
        var block = Assert.IsType<DocumentGeometryBlockInstance>(ConversionFamilyInstance.DocumentGeometry(placed));
        Assert.Equal("Chair::::Oak", block.Name);
        Assert.Equal(new Point3d[] { new(2, 3, 1), new(2, 4, 1), new(1, 3, 1), new(2, 3, 2) }, block.DescriptorPoints);
        Assert.Equal(ConversionElementId.ToGuid(new ElementId(7)), block.Id);
        Assert.Equal(Tuple.Create("Chair", "Oak"), ConversionFamilyInstance.DocumentGeometryNameToFamilyId(block.Name));

        var alongWall = Chair(new LocationCurve(new Line(P(0, 0), P(4, 0))));
        var curve = Assert.IsType<DocumentGeometryCurve>(ConversionFamilyInstance.DocumentGeometry(alongWall));
        Assert.Equal(new Point3d[] { new(0, 0, 0), new(4, 0, 0), new(0, -1, 1), new(0, 0, 1) }, curve.DescriptorPoints);
        Assert.Equal(new Dictionary<string, string> { ["Family Name"] = "Chair", ["Type Name"] = "Oak" }, curve.Data);

        // With no location, or with a location curve that holds no curve, nothing is produced.
        Assert.Null(ConversionFamilyInstance.DocumentGeometry(Chair(null)));
        Assert.Null(ConversionFamilyInstance.DocumentGeometry(Chair(new LocationCurve(null))));
    }

    [Fact]
    public void Room_becomes_labelled_point_and_polygon_with_holes()
    {
        var point = Assert.IsType<DocumentGeometryPoint>(ConversionRoom.DocumentGeometry(Kitchen()));
        // Mean of the 16 segment ends: eight around (2, 1), eight around (1.25, 0.75).
        Assert.Equal(new Point3d(1.625, 0.875, 0), Assert.Single(point.DescriptorPoints));
        // Segment Count is 8, the four edges of each of the two loops; the length ratio 8.00 fits
        // the finish loops (longest 4 over shortest 0.5), not the centre loops (5 over 0.5).
        Assert.Equal(new Dictionary<string, string>
        {
            ["Name"] = "Kitchen", ["Polygon Count"] = "2", ["Segment Count"] = "8", ["Segment Length Ratio"] = "8.00",
        }, point.Data);

        var shape = ConversionRoom.GetGeometryFromRoom(Kitchen())!;
        Assert.Equal(15, shape.Outer.Area(), 9);
        Assert.Equal(0.25, Assert.Single(shape.Holes).Area(), 9);
        Assert.Null(ConversionRoom.GetGeometryFromRoom(new Room()));
    }

    [Fact]
    public void Floor_becomes_mesh_of_its_solids_triangles()
    {
        XYZ[] Q(params (double X, double Y, double Z)[] c) => c.Select(p => P(p.X, p.Y, p.Z)).ToArray();
        // A 2 x 3 x 1 box made of six quad faces; triangulated, that is 12 triangles and 36
        // points.
        var box = new Solid(new[]
        {
            Q((0, 0, 0), (0, 3, 0), (2, 3, 0), (2, 0, 0)), Q((0, 0, 1), (2, 0, 1), (2, 3, 1), (0, 3, 1)),
            Q((0, 0, 0), (2, 0, 0), (2, 0, 1), (0, 0, 1)), Q((0, 3, 0), (0, 3, 1), (2, 3, 1), (2, 3, 0)),
            Q((0, 0, 0), (0, 0, 1), (0, 3, 1), (0, 3, 0)), Q((2, 0, 0), (2, 3, 0), (2, 3, 1), (2, 0, 1)),
        }.Select(f => new PlanarFace(f)));
        // The extra line in the geometry element adds no points: the count stays 36 and only box
        // corners appear.
        var floor = new Floor { GeometryElement = new GeometryElement(new GeometryObject[] { box, new Line(P(0, 0), P(1, 0)) }) };

        // The offset 12 lifts the box's z range from 0..1 to 12..13.
        var mesh = Assert.IsType<DocumentGeometryMesh>(ConversionFloor.DocumentGeometry(floor, 12));

        Assert.Equal(36, mesh.DescriptorPoints.Length);
        var corners = from x in new[] { 0.0, 2 } from y in new[] { 0.0, 3 } from z in new[] { 12.0, 13 } select new Point3d(x, y, z);
        // Distinct collapses the corners that triangles share down to eight; both sides are sorted
        // by string because Point3d has no natural order.
        Assert.Equal(corners.OrderBy(p => p.ToString()), mesh.DescriptorPoints.Distinct().OrderBy(p => p.ToString()));
    }

    [Fact]
    public void RoomSeparationCurve_becomes_line_arc_or_circle()
    {
        IDocumentGeometry? Convert(Curve? c, double zOffset = 0) =>
            ConversionRoomSeparationCurve.DocumentGeometry(new ModelLine { GeometryCurve = c }, zOffset);

        var line = Assert.IsType<DocumentGeometryCurve>(Convert(new Line(P(0, 0), P(3, 4))));
        Assert.Equal(new Point3d[] { new(0, 0, 0), new(3, 4, 0) }, line.DescriptorPoints);
        Assert.Equal(new[] { GeometryType.Polyline }, line.GeometryTypes);

        // A quarter arc about (1, 1) with radius 1 gives, in order, start (2, 1), centre (1, 1)
        // and end (1, 2).
        var arc = Assert.IsType<DocumentGeometryCurve>(Convert(new Arc(P(1, 1), 1, 0, Math.PI / 2)));
        Assert.Equal(new[] { GeometryType.Arc }, arc.GeometryTypes);
        new[] { new Point3d(2, 1, 0), new Point3d(1, 1, 0), new Point3d(1, 2, 0) }.Zip(arc.DescriptorPoints).ToList().ForEach(p => Near(p.First, p.Second));

        // A sweep of 2π becomes a Circle rather than an Arc: its points are the centre, the point
        // at angle 0, and the point at angle 2π/3.
        var circle = Assert.IsType<DocumentGeometryCurve>(Convert(new Arc(P(1, 1), 2, 0, 2 * Math.PI)));
        Assert.Equal(new[] { GeometryType.Circle }, circle.GeometryTypes);
        Near(new Point3d(1, 1, 0), circle.DescriptorPoints[0]);
        Near(new Point3d(3, 1, 0), circle.DescriptorPoints[1]);
        Near(new Point3d(1 + 2 * Math.Cos(2 * Math.PI / 3), 1 + 2 * Math.Sin(2 * Math.PI / 3), 0), circle.DescriptorPoints[2]);

        // Both a subclass of Line and a missing curve give null rather than a guessed shape.
        Assert.Null(Convert(new OtherLine()));
        Assert.Null(Convert(null));
    }

    /// <summary>A curve type the converter doesn't know: it matches on the exact type.</summary>
    class OtherLine : Line
    {
        public OtherLine() : base(P(0, 0), P(1, 0))
        {
        }
    }

    [Fact]
    public void ElementId_round_trips_through_guid()
    {
        // The extremes of long are included so the packing into a Guid is checked for sign and
        // full width.
        foreach (var value in new[] { 42L, -1, long.MaxValue, long.MinValue })
        {
            var guid = ConversionElementId.ToGuid(new ElementId(value));
            Assert.Equal(value, ConversionElementId.ToElementId(guid).Value);
        }
        Assert.NotEqual(ConversionElementId.ToGuid(new ElementId(1)), ConversionElementId.ToGuid(new ElementId(2)));
    }

    [Fact]
    public void Conversions_apply_zOffset_read_top_mirror_and_flip_facing()
    {
        // zOffset raises every converted point once: the room label too.
        var label = ConversionRoom.DocumentGeometry(Kitchen(), 3).DescriptorPoints;
        Assert.Equal(new Point3d(1.625, 0.875, 3), Assert.Single(label));
        // With no orientations set, the hand and facing tips land at +X and +Y; the offset 0.5
        // raises every point, location included.
        var raised = ConversionFamilyInstance.DocumentGeometry(Chair(new LocationPoint(P(2, 3, 1))), 0.5)!.DescriptorPoints;
        Assert.Equal(new Point3d[] { new(2, 3, 1.5), new(3, 3, 1.5), new(2, 4, 1.5), new(2, 3, 2.5) }, raised);
        var line = ConversionRoomSeparationCurve.DocumentGeometry(new ModelLine { GeometryCurve = new Line(P(0, 0), P(1, 0)) }, -2)!;
        Assert.All(line.DescriptorPoints, p => Assert.Equal(-2, p.Z));

        // Only the top-most instance's Mirrored flag flips the normal.
        var top = Chair(new LocationPoint(P(0, 0))); top.Mirrored = true;
        var middle = Chair(new LocationPoint(P(0, 0))); middle.SuperComponent = top;
        var nested = Chair(new LocationPoint(P(0, 0))); nested.SuperComponent = middle;
        Assert.Equal(-1, ConversionFamilyInstance.DocumentGeometry(nested)!.DescriptorPoints[3].Z);
        top.Mirrored = false;
        nested.Mirrored = true;
        Assert.Equal(1, ConversionFamilyInstance.DocumentGeometry(nested)!.DescriptorPoints[3].Z);

        // A flipped line-based instance faces the other side of its line.
        var flipped = Chair(new LocationCurve(new Line(P(0, 0), P(4, 0))));
        flipped.FacingFlipped = true;
        Assert.Equal(new Point3d(0, 1, 1), ConversionFamilyInstance.DocumentGeometry(flipped)!.DescriptorPoints[2]);
    }
}
