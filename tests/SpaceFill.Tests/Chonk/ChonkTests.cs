/*
 * Exercises the Chonk geometry library directly on small shapes built by the static Shapes
 * helpers, with no Revit document involved. The tests cover proposing repeated groups, classifying
 * differences between two geometry sets, finding linear arrays, clustering instances by descriptor
 * points and deriving their transforms, numbering alike nested groups, and polygon and descriptor
 * utilities. Each test builds its shapes inline and checks indexes, ids and transforms that can be
 * traced by hand.
 */
using Chonk;
using Chonk.ArraySearch;
using Chonk.Diff;
using Chonk.DocumentGeometries;
using Chonk.Geometry;
using Chonk.GroupingByDescriptor;
using Chonk.GroupingByMulti;
using Chonk.Search;
using Rhino.Geometry;
using Xunit;
using static SpaceFill.Tests.Chonk.Shapes;
using SC = Chonk.Descriptors.SpaceCoordinates;

namespace SpaceFill.Tests.Chonk;

public class ChonkTests
{
    [Fact]
    public async Task AutoBlock_proposes_the_repeated_pair()
    {
        // Two pairs with the same spacing of 3, one at x 0 and one at x 100, so the pair repeats
        // once.
        IDocumentGeometry[] g = { Rect(0, 0), Rect(3, 0), Rect(100, 0), Rect(103, 0) };

        var proposal = Assert.Single(AutoBlock.Run(g, 5));
        Assert.Equal(new[] { g[0].Id, g[1].Id }, proposal);

        var progress = new Recorder();
        var autoBlock = new AutoBlock();
        await autoBlock.Run(g, 5, CancellationToken.None, progress);
        Assert.Equal(new[] { g[0].Id, g[1].Id }, Assert.Single(autoBlock.Proposals));
        // The asynchronous run reports progress three times, with the values 1, 10 and 10.
        Assert.Equal(new[] { 1, 10, 10 }, progress.Values);

        var before = new List<IEnumerable<Guid>>();
        var cancelled = new AutoBlock { Proposals = before };
        // With the token already cancelled, Proposals keeps the very list it was given.
        await cancelled.Run(g, 5, new CancellationToken(true), new Recorder());
        Assert.Same(before, cancelled.Proposals);
    }

    [Fact]
    public void Classifier_sorts_unchanged_moved_scaled_changed_added_removed_and_inferred()
    {
        var a = Rect(0, 0); var b = Rect(10, 0); var c = Rect(20, 0); var d = Rect(30, 0);
        var e = Tri(40, 0); var g = Rect(60, 0);
        IDocumentGeometry[] external = { a, b, c, d, e, g };
        foreach (var x in external) x.External = true;
        // Each changed copy reuses its original's id: b shifted by (0,5), c as a larger rectangle,
        // and d with different proportions.
        var b2 = new DocumentGeometryPolygon(b.DescriptorPoints.Map(p => p + new Vector3d(0, 5, 0)), b.Id);
        var c2 = new DocumentGeometryPolygon(Rect(20, 0, 2, 2).DescriptorPoints, c.Id);
        var d2 = new DocumentGeometryPolygon(Rect(30, 0, 1, 2).DescriptorPoints, d.Id);
        // f exists only in the current set and e only in the external set, while h keeps g's shape
        // 7 higher under a new id, so the pair can only be inferred.
        var f = Rect(50, 0, 1, 3); var h = Rect(60, 7);
        IDocumentGeometry[] current = { new DocumentGeometryPolygon(a.DescriptorPoints, a.Id), b2, c2, d2, f, h };

        // Each id set gets extra ids with no geometry, one external and two current, which come
        // back as the unchecked counts (1, 2).
        var idsExternal = external.Select(x => x.Id).Append(Guid.NewGuid()).ToHashSet();
        var idsCurrent = current.Select(x => x.Id).Append(Guid.NewGuid()).Append(Guid.NewGuid()).ToHashSet();
        var diff = new Classifier().Run(external, current, idsExternal, idsCurrent);

        // The unchanged pair is a matched to itself, so its id appears twice.
        Assert.Equal(new[] { a.Id, a.Id }, diff.UnChanged);
        var moved = Assert.Single(diff.IsometricallyTransformed);
        Assert.Equal((b.Id, b.Id), (moved.Source, moved.Target));
        Near(b2.DescriptorPoints[2], moved.Transform * b.DescriptorPoints[2]);
        var scaled = Assert.Single(diff.UniformlyScaledTransformed);
        Assert.Equal(c.Id, scaled.Source);
        Near(c2.DescriptorPoints[2], scaled.Transform * c.DescriptorPoints[2]);
        Assert.Equal(d.Id, Assert.Single(diff.Changed).Source);
        Assert.Equal(new[] { e.Id }, diff.Removed);
        Assert.Equal(new[] { f.Id }, diff.Added);
        var inferred = Assert.Single(diff.InferredIsometricallyTransformed);
        Assert.Equal((g.Id, h.Id), (inferred.Source, inferred.Target));
        Assert.Empty(diff.InferredUniformlyScaledTransformed);
        Assert.Equal((1, 2), (diff.UnCheckedInExternal, diff.UnCheckedInCurrent));
    }

    [Fact]
    public void ArrayFinder_finds_copies_along_a_line()
    {
        // Copies are ordered along the line from the first given copy towards the second.
        var array = ArrayFinder.Find1DArray(new IDocumentGeometry[] { Rect(2, 0), Rect(4, 0), Rect(0, 0), Rect(6, 0) });

        // Start 2 and end 3 are the input indexes of the rectangles at x 0 and x 6, with 4 copies
        // and a start-to-end shift of 6.
        Assert.Equal((2, 3, 4), (array.StartIndex, array.EndIndex, array.Count));
        Assert.Equal(new Vector3d(6, 0, 0), array.TranslationStartToEnd);
        // A single shape, mismatched shapes, or a copy off the line each give no array.
        Assert.Null(ArrayFinder.Find1DArray(new IDocumentGeometry[] { Rect(0, 0) }));
        Assert.Null(ArrayFinder.Find1DArray(new IDocumentGeometry[] { Rect(0, 0), Tri(2, 0) }));
        Assert.Null(ArrayFinder.Find1DArray(new IDocumentGeometry[] { Rect(0, 0), Rect(2, 0), Rect(4, 1) }));
    }

    [Fact]
    public void MetaCluster_finds_moved_and_mirrored_instances_and_their_transforms()
    {
        var chair = Frame(P(0, 0), Vector3d.XAxis, Vector3d.YAxis);
        var table = Frame(P(3, 1), Vector3d.YAxis, -Vector3d.XAxis);
        Func<Point3d, Point3d> turned = p => P(20 - p.Y, p.X, p.Z);  // quarter turn, then moved
        Func<Point3d, Point3d> mirrored = p => P(100 - p.X, p.Y, p.Z); // reflected in x = 50
        IDocumentGeometry[] all =
        {
            Block("Chair", chair), Block("Table", table),
            Block("Chair", chair.Map(turned)), Block("Table", table.Map(turned)),
            Block("Chair", chair.Map(mirrored)), Block("Table", table.Map(mirrored)),
        };

        // The first chair and table are the reference group that the other instances are matched
        // against.
        var creator = new ClusterByDescriptorCreator(all, new[] { all[0].Id, all[1].Id });
        var clusters = new MetaCluster(creator).Create();

        Assert.Equal(new[] { 2, 3 }, clusters[0].Indexes);
        Assert.False(clusters[0].Mirror);
        Assert.Equal(new[] { 4, 5 }, clusters[1].Indexes);
        Assert.True(clusters[1].Mirror);
        // With no reference ids there is nothing to cluster.
        Assert.Empty(new MetaCluster(new ClusterByDescriptorCreator(all, Array.Empty<Guid>())).Create());
        var transforms = TransformCreation.CreateTransforms(creator, clusters, Point3d.Origin).ToArray();
        foreach (var (transform, cluster) in transforms.Zip(clusters))
        {
            for (var k = 0; k < 2; k++)
            {
                for (var i = 0; i < 4; i++)
                {
                    // Each transform must carry reference member k onto the matching member of its
                    // cluster, checked point by point.
                    Near(all[cluster.Indexes[k]].DescriptorPoints[i], transform * all[k].DescriptorPoints[i]);
                }
            }
        }
    }

    [Fact]
    public void MetaClusterNested_numbers_instances_of_one_another_alike()
    {
        // A group is a rectangle and a triangle set gap apart along x.
        IDocumentGeometry[] Group(double x, double gap) => new IDocumentGeometry[] { Rect(x, 0), Tri(x + gap, 0) };
        // The first group reflected in the y axis.
        var mirroredFirst = Group(0, 2).Select(g => (IDocumentGeometry) Poly(g.DescriptorPoints.Map(p => P(-p.X, p.Y)))).ToArray();

        var numbers = new MetaClusterNested(new[] { Group(0, 2), Group(50, 2), Group(100, 3), mirroredFirst }).Create();

        // Groups with gap 2, moved or mirrored, share number 0, while the gap-3 group gets 1.
        Assert.Equal(new[] { 0, 0, 1, 0 }, numbers);
    }

    [Fact]
    public void Polygon_and_descriptors()
    {
        // An L shape covering 3 of a 2 x 2 square; its inner corner (1,1) gives the one 270 degree
        // angle.
        var l = new Polygon(new List<Point3d> { P(0, 0), P(2, 0), P(2, 1), P(1, 1), P(1, 2), P(0, 2) });
        Assert.Equal(3, l.Area(), 9);
        Assert.True(l.Contains2D(P(0.5, 1.5)));
        Assert.False(l.Contains2D(P(1.5, 1.5)));
        Assert.False(l.IsClockwise());
        Assert.Equal(new[] { 90.0, 90, 90, 270, 90, 90 }, l.GetInteriorAngles().Select(a => Math.Round(a * 180 / Math.PI, 6)));

        // Clockwise, with the collinear point (0,1) giving a 180 degree angle.
        var cw = new Polygon(new List<Point3d> { P(0, 0), P(0, 1), P(0, 2), P(3, 2), P(3, 0) });
        Assert.True(cw.IsClockwise());
        Assert.Equal(new[] { 90.0, 180, 90, 90, 90 }, cw.GetInteriorAngles().Select(a => Math.Round(a * 180 / Math.PI, 6)));
        cw.MakeCCW();
        Assert.False(cw.IsClockwise());
        cw.RemoveRedundantVertices();
        // MakeCCW reverses the order, and the collinear (0,1) is dropped.
        Assert.Equal(new[] { P(3, 0), P(3, 2), P(0, 2), P(0, 0) }, cw.Points);

        // Three start points in two directions give six variants.
        var variants = new Polygon(new List<Point3d> { P(0, 0), P(1, 0), P(0, 1) }).CreateShiftAndReflectionVariants().ToList();
        Assert.Equal(6, variants.Count);
        Assert.Equal(new[] { P(1, 0), P(0, 1), P(0, 0) }, variants[1].Points);
        Assert.Equal(new[] { P(0, 1), P(1, 0), P(0, 0) }, variants[3].Points);

        var frame = Frame(P(1, 2, 3), Vector3d.XAxis, Vector3d.YAxis);
        // A quarter turn plus a shift matches without mirroring; reflecting x matches as a mirror,
        // and stretching x gives no match.
        var moved = frame.Map(p => P(5 - p.Y, p.X, p.Z + 1));
        var match = SC.Utils.FindMatch(frame, moved, 0.01);
        Assert.True(match.Same);
        Assert.False(match.Mirror);
        match = SC.Utils.FindMatch(frame, frame.Map(p => P(-p.X, p.Y, p.Z)), 0.01);
        Assert.True(match.Same);
        Assert.True(match.Mirror);
        Assert.False(SC.Utils.FindMatch(frame, Frame(P(0, 0), Vector3d.XAxis * 2, Vector3d.YAxis), 0.01).Same);

        // The centroid of (0,0) and (2,0) is (1,0), at distance 1 from each point.
        Assert.Equal(new[] { 1.0, 1.0 }, CentroidDistance.Descriptor(new[] { P(0, 0), P(2, 0) }));
        Assert.Equal(new[] { new[] { 1.0 }, new[] { 1.0 } }, CentroidDistance.DescriptorsCurrentSet(new[] { new[] { P(0, 0) }, new[] { P(2, 0) } }));
    }
}
