/*
 * Exercises the Chonk geometry-matching rules through their public calls, with the Shapes helpers
 * building the points, outlines and blocks. Each fact builds small inputs whose answer can be
 * worked out by hand, then checks the match result's Same, Scale and Mirror fields, or the diff
 * and search outputs. The facts cover matching by kind and by scale, matching by data and name,
 * tolerance edges, array finding, grouping, and the classifier's diff. The final fact covers which
 * set of fragments the subtree search selects. The facts share no state, so they can run in any
 * order.
 */
using Chonk;
using Chonk.Diff;
using Chonk.ArraySearch;
using Chonk.DocumentGeometries;
using Chonk.GroupingByMulti;
using Chonk.Matching;
using Chonk.Search;
using Rhino.Geometry;
using Utils.Graph;
using Xunit;
using static SpaceFill.Tests.Chonk.Shapes;
using SC = Chonk.Descriptors.SpaceCoordinates;

namespace SpaceFill.Tests.Chonk;

public class ChonkRuleTests
{
    [Fact]
    public void Descriptor_kinds_match_only_their_own_kind()
    {
        // Two single points match wherever they lie, even at different heights.
        Assert.True(new DocumentGeometryPoint(new[] { P(0, 0) }, Guid.NewGuid()).EqualsIsometrically(new DocumentGeometryPoint(new[] { P(5, 7, 1) }, Guid.NewGuid())).Same);
        var line = Poly(P(0, 0), P(3, 0));
        Assert.True(line.EqualsIsometrically(Poly(P(1, 1), P(1, 4))).Same);
        // Segments of length 3 and 4 differ, so no isometry joins them.
        Assert.False(line.EqualsIsometrically(Poly(P(0, 0), P(4, 0))).Same);
        // A length-3 segment against a length-6 one gives Scale 3/6 = 0.5, the first against the
        // second.
        var scaled = line.EqualsUniformlyScaled(Poly(P(0, 0), P(0, 6)));
        Assert.Equal((true, 0.5), (scaled.Same, scaled.Scale));
        // Collinear points (a line) and a triangle never match, nor do a flat and a lifted outline.
        Assert.False(Poly(P(0, 0), P(1, 0), P(2, 0)).EqualsIsometrically(Poly(P(0, 0), P(1, 0), P(2, 0.5))).Same);
        Assert.False(Rect(0, 0).EqualsIsometrically(Poly(P(0, 0), P(1, 0), P(1, 1), P(0, 1, 0.5))).Same);
        var frame = Block("A", Frame(P(0, 0), Vector3d.XAxis, Vector3d.YAxis));
        // The map (x, y, z) to (9 − 2y, 9 + 2x, 2z) turns the frame a quarter turn, doubles it and
        // moves it, so the scale read back is 1/2.
        var spatial = frame.EqualsUniformlyScaled(Block("A", frame.DescriptorPoints.Map(p => P(9 - 2 * p.Y, 9 + 2 * p.X, 2 * p.Z))));
        Assert.Equal((true, 0.5), (spatial.Same, spatial.Scale));
        // Spacings 1 and 2 along X against 2 and 4 along Y keep their ratio, so collinear points
        // still match, at 0.5.
        var collinear = Poly(P(0, 0), P(1, 0), P(3, 0)).EqualsUniformlyScaled(Poly(P(5, 5), P(5, 7), P(5, 11)));
        Assert.Equal((true, 0.5), (collinear.Same, collinear.Scale));
        // Point sets are matched by their own kind of descriptor, and different lengths never match.
        Assert.True(SC.Utils.FindMatch(new[] { P(0, 0) }, new[] { P(3, 4) }, 0.01).Same);
        Assert.False(SC.Utils.FindMatch(new[] { P(0, 0), P(1, 0) }, new[] { P(0, 0), P(2, 0) }, 0.01).Same);
        // A rectangle and a quadrilateral with one corner pulled out have the same point count but
        // not the same shape.
        Assert.False(SC.Utils.FindMatch(Rect(0, 0).DescriptorPoints, new[] { P(0, 0), P(1, 0), P(1, 1), P(0, 5) }, 0.01).Same);
        Assert.False(SC.Utils.FindMatch(new[] { 0, 0, 1.0 }, new[] { 0, 0, 1.0, 5, 5, 5 }, 0.01).Same);
    }

    [Fact]
    public void Document_geometries_match_only_same_kind_data_name_and_curve_type()
    {
        var points = Rect(0, 0).DescriptorPoints;
        var moved = Rect(5, 5).DescriptorPoints;
        // The same coordinates held as a point set and as a mesh do not match, while two meshes
        // moved apart do.
        Assert.False(new DocumentGeometryPoint(points, Guid.NewGuid()).EqualsIsometrically(new DocumentGeometryMesh(moved, Guid.NewGuid())).Same);
        Assert.True(new DocumentGeometryMesh(points, Guid.NewGuid()).EqualsIsometrically(new DocumentGeometryMesh(moved, Guid.NewGuid())).Same);
        Assert.False(Rect(0, 0).EqualsIsometrically(Tri(0, 0)).Same);

        var withData = Rect(0, 0); withData.Data = new() { ["Name"] = "Kitchen" };
        var same = Rect(5, 5); same.Data = new() { ["Name"] = "Kitchen" };
        var other = Rect(5, 5); other.Data = new() { ["Name"] = "Bath" };
        Assert.True(withData.EqualsIsometrically(same).Same);
        Assert.False(withData.EqualsIsometrically(other).Same);
        // A geometry with data does not match one without. The next line checks the reverse order
        // under scaled matching.
        Assert.False(withData.EqualsIsometrically(Rect(5, 5)).Same);
        Assert.False(Rect(5, 5).EqualsUniformlyScaled(withData).Same);

        var frame = Frame(P(0, 0), Vector3d.XAxis, Vector3d.YAxis);
        Assert.False(Block("Chair", frame).EqualsIsometrically(Block("Table", frame)).Same);
        // Builds curves over the same points that differ only in curve types and closedness, so
        // each failing match below is due to one of these.
        DocumentGeometryCurve Curve(bool closed, params GeometryType[] types) => new(points, Guid.NewGuid(), types, closed);
        Assert.True(Curve(false, GeometryType.Polyline).EqualsIsometrically(Curve(false, GeometryType.Polyline)).Same);
        Assert.False(Curve(false, GeometryType.Polyline).EqualsIsometrically(Curve(false, GeometryType.Arc)).Same);
        Assert.False(Curve(true, GeometryType.Arc).EqualsIsometrically(Curve(false, GeometryType.Arc)).Same);
    }

    [Fact]
    public void Mirror_is_found_in_space_and_applied_by_the_transform()
    {
        var unit = Frame(P(0, 0), Vector3d.XAxis, Vector3d.YAxis);
        var origin = new DocumentGeometryCurve(unit, Guid.NewGuid(), Array.Empty<GeometryType>());
        // A corner walked clockwise: the inward axis lies right of the edge, so the frame is left-handed.
        var anchor = new DocumentGeometryCurve(new[] { P(4, 4), P(4, 3), P(3, 4), P(4, 4, 1) }, Guid.NewGuid(), Array.Empty<GeometryType>());
        // The match reports a mirror, and the built transform must carry each of the four frame
        // points onto the anchor's points.
        var match = origin.EqualsIsometrically(anchor);
        Assert.Equal((true, (bool?) true), (match.Same, match.Mirror));
        var transform = TransformCreation.CreateSingleTransform(origin, anchor, match);
        for (var i = 0; i < 4; i++) Near(anchor.DescriptorPoints[i], transform * unit[i]);
        // A quarter turn about Z, (x, y) to (−y, x), is a rotation, so the match is found with
        // Mirror false.
        var turned = new DocumentGeometryCurve(unit.Map(p => P(-p.Y, p.X, p.Z)), Guid.NewGuid(), Array.Empty<GeometryType>());
        Assert.Equal((true, (bool?) false), (origin.EqualsIsometrically(turned).Same, origin.EqualsIsometrically(turned).Mirror));

        // Flat outlines carry no handedness: a reflected copy matches without a mirror state.
        var flat = Tri(0, 0).EqualsIsometrically(Poly(P(0, 0), P(-1, 0), P(0, 2)));
        Assert.Equal((true, (bool?) null), (flat.Same, flat.Mirror));

        // Once one Z matched only negated, every later Z must too.
        Assert.True(SC.Utils.FindMatch(new[] { 0, 0, 1.0, 1, 0, 2 }, new[] { 0, 0, -1.0, 1, 0, -2 }, 0.01).Mirror);
        Assert.False(SC.Utils.FindMatch(new[] { 0, 0, 1.0, 1, 0, 2 }, new[] { 0, 0, -1.0, 1, 0, 2 }, 0.01).Same);
        // Once one Z matched only directly, every later Z must too.
        Assert.False(SC.Utils.FindMatch(new[] { 0, 0, 1.0, 1, 0, 2 }, new[] { 0, 0, 1.0, 1, 0, -2 }, 0.01).Same);
    }

    [Fact]
    public void Tolerance_edges_are_inclusive()
    {
        // A difference of exactly 0.01 is within the tolerance, and 0.0101 is beyond it.
        Assert.True(SC.Utils.FindMatch(new[] { 0, 0, 0.0 }, new[] { 0.01, 0, 0 }, 0.01).Same);
        Assert.False(SC.Utils.FindMatch(new[] { 0, 0, 0.0 }, new[] { 0.0101, 0, 0 }, 0.01).Same);
        // A corner lifted within the absolute tolerance (0.01) keeps the outline flat.
        Assert.True(Rect(0, 0).EqualsIsometrically(Poly(P(0, 0), P(1, 0), P(1, 1), P(0, 1, 0.009))).Same);
        // The third rectangle's second coordinate off by 0.009 still lets the three form an array.
        // Off by 0.02, they do not.
        Assert.NotNull(ArrayFinder.Find1DArray(new IDocumentGeometry[] { Rect(0, 0), Rect(2, 0), Rect(4, 0.009) }));
        Assert.Null(ArrayFinder.Find1DArray(new IDocumentGeometry[] { Rect(0, 0), Rect(2, 0), Rect(4, 0.02) }));
        // A pair exactly at the search distance is linked, one just past it is not.
        IDocumentGeometry[] pairs = { Rect(0, 0), Rect(3, 0), Rect(100, 0), Rect(103, 0) };
        // Each pair lies 3 apart, and the run gives a single result at distance 3 and none at
        // 2.99.
        Assert.Single(AutoBlock.Run(pairs, 3));
        Assert.Empty(AutoBlock.Run(pairs, 2.99));
    }

    [Fact]
    public void Classifier_pairs_ambiguous_copies_by_the_transform_that_explains_most()
    {
        IDocumentGeometry[] external = { Rect(0, 0), Rect(10, 0), Rect(20, 0) };
        foreach (var x in external) x.External = true;
        // Two copies moved alike, the third left in place under a new id.
        IDocumentGeometry[] current = { Rect(0, 5), Rect(10, 5), Rect(20, 0) };
        var diff = new Classifier().Run(external, current, external.Select(x => x.Id).ToHashSet(), current.Select(x => x.Id).ToHashSet());

        // The unmoved copy is reported as unchanged, with its external id and its current id.
        Assert.Equal(new[] { external[2].Id, current[2].Id }, diff.UnChanged);
        // The moved pairs are ordered by their source's index in the external list, so the
        // comparison does not depend on the classifier's output order.
        Assert.Equal(new[] { (external[0].Id, current[0].Id), (external[1].Id, current[1].Id) },
            diff.InferredIsometricallyTransformed.Select(t => (t.Source, t.Target)).OrderBy(t => Array.FindIndex(external, x => x.Id == t.Source)));
        Assert.Empty(diff.Added.Concat(diff.Removed));

        // Points are never paired: they count as removed and added.
        IDocumentGeometry[] pointsExternal = { new DocumentGeometryPoint(new[] { P(0, 0) }, Guid.NewGuid()), new DocumentGeometryPoint(new[] { P(1, 0) }, Guid.NewGuid()) };
        foreach (var x in pointsExternal) x.External = true;
        IDocumentGeometry[] pointsCurrent = { new DocumentGeometryPoint(new[] { P(0, 3) }, Guid.NewGuid()), new DocumentGeometryPoint(new[] { P(1, 3) }, Guid.NewGuid()) };
        diff = new Classifier().Run(pointsExternal, pointsCurrent, pointsExternal.Select(x => x.Id).ToHashSet(), pointsCurrent.Select(x => x.Id).ToHashSet());
        Assert.Equal((2, 2), (diff.Removed.Count, diff.Added.Count));
    }

    [Fact]
    public void Classifier_leaves_shared_ids_without_geometry_unchecked_and_tells_point_counts_apart()
    {
        // The missing id is passed in both id sets, but only the external side holds its geometry.
        var a = Rect(0, 0); var missing = Rect(10, 0);
        a.External = missing.External = true;
        // The same id edited to hold one more corner, the old corners left in place.
        var edited = new DocumentGeometryPolygon(new[] { P(0, 0), P(1, 0), P(1, 1), P(0, 1), P(0, 0.5) }, a.Id);
        HashSet<Guid> Ids() => new() { a.Id, missing.Id };
        var diff = new Classifier().Run(new IDocumentGeometry[] { a, missing }, new IDocumentGeometry[] { edited }, Ids(), Ids());

        // The edited polygon has five points against four, so its shared id is reported as changed
        // rather than unchanged.
        Assert.Equal(a.Id, Assert.Single(diff.Changed).Source);
        Assert.Empty(diff.UnChanged);
        // The missing id counts as one unchecked entry on the current side and none on the
        // external side.
        Assert.Equal((0, 1), (diff.UnCheckedInExternal, diff.UnCheckedInCurrent));
    }

    [Fact]
    public void SubtreeSearch_keeps_to_the_first_path_after_a_shorter_best()
    {
        // Fragments by edge count and weight; 2 overlaps 0 and 1. The first path is 0, 1; then 2
        // alone explains as much for less, and 3, 4 is a path as long as the first.
        Fragment F(int edges, double weight) => new(Transform.Identity, Enumerable.Range(0, edges).Select(i => new Edge(i, i)).ToList()) { Weight = weight };
        // Each edge conflicts fragment 2 with 0 and with 1. Weights total 10 for 0 and 1, 1 for 2,
        // and 10 for 3 and 4.
        var graph = new UndirectedGraph<Fragment, Edge>(new[] { F(2, 5), F(2, 5), F(4, 1), F(2, 5), F(2, 5) }, new[] { new Edge(0, 2), new Edge(1, 2) });
        var search = new SubtreeSearch(graph, 4);

        search.Search();

        // Only fragment 2 is selected: the equally long path 3, 4 does not take over after it.
        Assert.Equal(new[] { 2 }, search.Best!.SelectedIndexes);
    }
}
