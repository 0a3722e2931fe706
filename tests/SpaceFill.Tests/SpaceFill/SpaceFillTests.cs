/*
 * Tests the furniture library pipeline: saving and loading the data set, filtering and
 * deduplicating scanned rooms, clustering rooms by shape, building anchor frames, filling a target
 * room and scoring the candidates. Helpers turn flat coordinate lists into points, build chair
 * blocks from a location plus hand, facing and normal vectors, and build simplified rooms with one
 * neighbour area per outline segment. The main path runs Examples through
 * CreateDataset.ClusterUniqueRooms and then new Filler(clusters, target).Run(), which returns
 * groups of candidates carrying content elements and a Score. The final facts check the geometric
 * tolerances that deduplication, clustering and placement keys rely on.
 */
using Chonk.DocumentGeometries;
using Chonk.Geometry;
using Chonk.GroupingByMulti;
using Matching;
using Rhino.Geometry;
using SpaceFill;
using SpaceFill.Fill;
using SpaceFill.Search;
using Xunit;

namespace SpaceFill.Tests.Rooms;

public class SpaceFillTests
{
	private const string Chair = "Chair::::A";
	private static readonly Vector3d X = Vector3d.XAxis, Y = Vector3d.YAxis, Z = Vector3d.ZAxis;

	/// <summary>
	/// Consecutive values pair into points at z = 0, so Points(0, 0, 4, 0) gives (0, 0) and (4, 0);
	/// integer division drops an odd trailing value.
	/// </summary>
	private static List<Point3d> Points ( params double[] xy ) =>
		Enumerable.Range ( 0, xy.Length / 2 ).Select ( i => new Point3d ( xy[2 * i], xy[2 * i + 1], 0 ) ).ToList ();

	/// <summary>Location, hand tip, facing tip, normal tip; a left-handed set is a mirrored instance.</summary>
	private static DocumentGeometryBlockInstance Block ( Point3d at, Vector3d hand, Vector3d facing, Vector3d normal, string name = Chair ) =>
		new ( new[] {at, at + hand, at + facing, at + normal}, Guid.NewGuid (), name );

	/// <summary>
	/// When no areas are given, each outline vertex gets a 0, so areas[i] is the neighbour area on
	/// the segment that starts at vertex i.
	/// </summary>
	private static RevitRoomSimplified Room ( List<Point3d> outline, string path, double[]? areas, params DocumentGeometryBlockInstance[] furniture ) =>
		new ( new Polygon ( outline ), areas ?? new double[outline.Count], furniture.ToList (), "Room", path );

	// 4 x 3 with the chair 0.5 from corner (0,0); 5 x 3.5 starting at another corner, neighbour on its
	// bottom wall; 4.5 x 3 mirrored (chair mirrored too) starting at another corner, neighbour on its
	// bottom wall; an L-shaped room.
	private static List<RevitRoomSimplified> Examples () =>
	[
		Room ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ), "P1.rvt", null, Block ( new Point3d ( 0.5, 0.5, 0 ), X, Y, Z ) ),
		Room ( Points ( 15, 0, 15, 3.5, 10, 3.5, 10, 0 ), "P2.rvt", [0, 0, 0, 20], Block ( new Point3d ( 10.5, 0.5, 0 ), X, Y, Z ) ),
		Room ( Points ( 0, 3, -4.5, 3, -4.5, 0, 0, 0 ), "P1.rvt", [0, 0, 30, 0], Block ( new Point3d ( -0.5, 0.5, 0 ), -X, Y, Z ) ),
		Room ( Points ( 0, 0, 4, 0, 4, 2, 2, 2, 2, 4, 0, 4 ), "P3.rvt", null, Block ( new Point3d ( 1, 1, 0 ), X, Y, Z ) )
	];

	/// <summary>
	/// A looser 1e-6 than the converter tests, because placements are composed from several
	/// transforms.
	/// </summary>
	private static void Near ( Point3d expected, Point3d actual ) => Assert.True ( expected.DistanceTo ( actual ) < 1e-6, $"{expected} != {actual}" );

	[Fact]
	public void LibraryFileRoundTripsAndMissingFileIsEmpty ()
	{
		// The sub folder does not exist yet: loading a missing file gives empty lists, and the
		// save must create the folder for the later load to succeed.
		var folder = Directory.CreateTempSubdirectory ( "spacefill" ).FullName;
		var path = Path.Combine ( folder, "sub", "library.json" );
		Assert.Empty ( IO.LoadDataSet ( path ).Rooms );
		Assert.Empty ( IO.LoadDataSet ( path ).FamilySymbols );

		var rooms = Examples ();
		// A non-default Occurence, so that the round trip shows the value is stored rather than
		// reset.
		rooms[2].Occurence = 3;
		var drawing = new List<Polygon> {new ( Points ( -0.25, -0.25, 0.25, -0.25, 0.25, 0.25 ) )};
		IO.SaveDataSet ( path, new SourceData ( rooms, [new FamilySymbolData ( "Chair", "A", "c:/chair.rfa", drawing )] ) );
		var loaded = IO.LoadDataSet ( path );

		// Fields are compared one by one, not with whole-object equality.
		Assert.Equal ( rooms.Count, loaded.Rooms.Count );
		for ( var i = 0; i < rooms.Count; i++ )
		{
			Assert.Equal ( rooms[i].Finish.Points, loaded.Rooms[i].Finish.Points );
			Assert.Equal ( rooms[i].FilePath, loaded.Rooms[i].FilePath );
			Assert.Equal ( rooms[i].AverageAreaConnectingRoomOnSegments, loaded.Rooms[i].AverageAreaConnectingRoomOnSegments );
			Assert.Equal ( rooms[i].Occurence, loaded.Rooms[i].Occurence );
			Assert.Equal ( rooms[i].Furniture[0].Name, loaded.Rooms[i].Furniture[0].Name );
			Assert.Equal ( rooms[i].Furniture[0].Id, loaded.Rooms[i].Furniture[0].Id );
			Assert.Equal ( rooms[i].Furniture[0].DescriptorPoints, loaded.Rooms[i].Furniture[0].DescriptorPoints );
		}

		var symbol = Assert.Single ( loaded.FamilySymbols );
		Assert.Equal ( ("Chair::::A", "c:/chair.rfa"), (symbol.FullName, symbol.FamilyPath) );
		Assert.Equal ( drawing[0].Points, Assert.Single ( symbol.Drawing ).Points );
		// P1.rvt belongs to two rooms but is listed once, in first-seen order.
		Assert.Equal ( ["P1.rvt", "P2.rvt", "P3.rvt"], IO.GetUniqueProjectPaths ( loaded ) );
	}

	[Fact]
	public void ValidRoomsAreFurnishedOutlinesAndDuplicatesGoUnderShiftOrReflection ()
	{
		RevitRoom Scanned ( List<Point3d> outline, params IDocumentGeometry[] furniture ) =>
			new ( new RoomBoundaryPolygon ( new Polygon ( outline ), new Polygon ( outline ) ), [], furniture.ToList (), [], "Bed", 7 )
				{AverageAreaConnectingRoomOnSegments = [1, 2, 3, 4]};
		var chair = Block ( new Point3d ( 0.5, 0.5, 0 ), X, Y, Z );
		// The bare rectangle is dropped for having no furniture and the two-point outline as not a
		// room, leaving only the furnished rectangle.
		var valid = CreateDataset.CreateValidRooms ( [
			Scanned ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ), chair ),
			Scanned ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ) ),
			Scanned ( Points ( 0, 0, 4, 0 ), chair )
		] );
		var room = Assert.Single ( valid );
		Assert.Equal ( (4, "Bed", 1, 4.0), (room.Finish.Points.Count, room.Name, room.Furniture.Count, room.AverageAreaConnectingRoomOnSegments[3]) );

		var original = Room ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ), "", null, chair );
		// The same rectangle walked clockwise from another corner with the same chair; together
		// with the turned and mirrored rooms, it folds into the original.
		var reflected = Room ( Points ( 4, 3, 4, 0, 0, 0, 0, 3 ), "", null, Block ( new Point3d ( 0.5, 0.5, 0 ), X, Y, Z ) );
		// Turned by 90 degrees and moved, chair with it.
		var turned = Room ( Points ( 10, 10, 10, 14, 7, 14, 7, 10 ), "", null, Block ( new Point3d ( 9.5, 10.5, 0 ), Y, -X, Z ) );
		// Mirror image, chair mirrored.
		var mirrored = Room ( Points ( -4, 0, 0, 0, 0, 3, -4, 3 ), "", null, Block ( new Point3d ( -0.5, 0.5, 0 ), -X, Y, Z ) );
		// The three kept variants differ from the original in chair position, outline size or
		// chair rotation, so they are not duplicates.
		var chairElsewhere = Room ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ), "", null, Block ( new Point3d ( 1.5, 0.5, 0 ), X, Y, Z ) );
		var otherOutline = Room ( Points ( 0, 0, 5, 0, 5, 3, 0, 3 ), "", null, Block ( new Point3d ( 0.5, 0.5, 0 ), X, Y, Z ) );
		// Same place, chair turned: not a duplicate.
		var chairTurned = Room ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ), "", null, Block ( new Point3d ( 0.5, 0.5, 0 ), Y, -X, Z ) );

		// Survivors keep input order, and the original's Occurence of 4 counts itself plus the
		// three rooms folded into it.
		var kept = CreateDataset.DeduplicateRooms ( [original, reflected, turned, mirrored, chairElsewhere, otherOutline, chairTurned] );
		Assert.Equal ( [original, chairElsewhere, otherOutline, chairTurned], kept );
		Assert.Equal ( 4, original.Occurence );
	}

	[Fact]
	public void ClusterUniqueRoomsAlignsRectanglesAndSeparatesTheLShape ()
	{
		var clusters = CreateDataset.ClusterUniqueRooms ( Examples (), "p2.RVT" );
		Assert.Equal ( [4, 6], clusters.Select ( c => c.Statistics.AngleSequence.Length ) );

		var rectangles = clusters[0];
		var statistics = rectangles.Statistics;
		Assert.Equal ( 3, rectangles.GetDocumentsCount () );
		Assert.All ( statistics.AngleSequence, angle => Assert.Equal ( Math.PI / 2, angle, 6 ) );
		// Long walls first in every room, the mirrored one read by its reflected walk.
		Assert.Equal ( [4, 5, 4.5], statistics.GlobalSegmentSizes[0] );
		Assert.Equal ( [3, 3.5, 3], statistics.GlobalSegmentSizes[1] );
		var ranges = statistics.GetSegmentLengthsSequence ();
		Assert.Equal ( (4, 5, 3, 3.5), (ranges[0].Min, ranges[0].Max, ranges[1].Min, ranges[1].Max) );
		// The neighbour on each room's bottom wall lands on segment 0.
		Assert.Equal ( [0, 20, 30], statistics.AverageAreaConnectingRooms[0] );
		Assert.Equal ( [false, true, false], statistics.InCurrentProject );
		Assert.Equal ( [1, 1, 1], statistics.Occurence );

		// One chair placement, at corner 0, for all three rooms (the mirrored one included).
		Assert.Equal ( [true, false, false, false], rectangles.Content.Select ( c => c != null ) );
		// Relative to the anchor, the chair sits at (0.5, 0.5); a positive determinant means it is
		// not mirrored there, even for the mirrored room, because its anchor frame is mirrored
		// with it.
		var placement = Assert.Single ( rectangles.Content[0]![Chair] ).GetTransformFromAnchorToContentLocal ();
		Near ( new Point3d ( 0.5, 0.5, 0 ), placement * Point3d.Origin );
		Assert.True ( placement.Determinant > 0 );

		// Sixty four-point polygons spanning the size ranges; polygon 0 is the smallest room (4 x
		// 3) and polygon 10 has its far corner at the middle of both ranges, (4.5, 3.25).
		var polygons = statistics.GetInterpolationPolygons ( 60 );
		Assert.Equal ( 60, polygons.Count );
		Assert.All ( polygons, p => Assert.Equal ( 4, p.Points.Count ) );
		Assert.Equal ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ), polygons[0].Points.Select ( p => new Point3d ( Math.Round ( p.X, 9 ), Math.Round ( p.Y, 9 ), 0 ) ) );
		Near ( new Point3d ( 4.5, 3.25, 0 ), polygons[10].Points[2] );
	}

	[Fact]
	public void FillerPlacesTheChairAsInTheExamplesBestFirst ()
	{
		var clusters = CreateDataset.ClusterUniqueRooms ( Examples (), "P2.rvt" );
		// A 4.2 x 3.2 target with a neighbour of area 25 on its bottom wall (segment 0).
		var target = Room ( Points ( 20, 20, 24.2, 20, 24.2, 23.2, 20, 23.2 ), "", [25, 0, 0, 0] );

		// One group, from the rectangle cluster, with four candidates, one per corner anchor,
		// sorted by average score from highest to lowest.
		var group = Assert.Single ( new Filler ( clusters, target ).Run () );
		Assert.Equal ( 4, group.Count );
		Assert.Equal ( group.OrderByDescending ( c => c.Score.GetAverage () ), group );

		var chairs = group.Select ( c => Assert.Single ( c.ContentElements ) ).ToList ();
		Assert.All ( chairs, chair => Assert.Equal ( Chair, chair.Name ) );
		// The candidate at corner (20.5, 20.5) keeps the example's frame: hand toward +X, facing
		// toward +Y.
		var upright = chairs.Single ( c => (c.Transform * Point3d.Origin).DistanceTo ( new Point3d ( 20.5, 20.5, 0 ) ) < 1e-6 ).Transform;
		Near ( new Point3d ( 21.5, 20.5, 0 ), upright * new Point3d ( 1, 0, 0 ) );
		Near ( new Point3d ( 20.5, 21.5, 0 ), upright * new Point3d ( 0, 1, 0 ) );
		// The walk from (24.2, 20) westwards is clockwise: the chair comes mirrored into that corner.
		var mirrored = chairs.Single ( c => (c.Transform * Point3d.Origin).DistanceTo ( new Point3d ( 23.7, 20.5, 0 ) ) < 1e-6 ).Transform;
		Near ( new Point3d ( 22.7, 20.5, 0 ), mirrored * new Point3d ( 1, 0, 0 ) );
		Assert.True ( mirrored.Determinant < 0 );

		// Best first: the anchorings that put the target's neighbour on the examples' neighbour wall.
		Assert.Equal ( 20.5, (chairs[0].Transform * Point3d.Origin).Y, 6 );

		// A triangle matches no cluster, and a 6 m wide rectangle is wider than the widest example
		// (5), so neither gets candidates.
		Assert.Empty ( new Filler ( clusters, Room ( Points ( 0, 0, 4, 0, 2, 3 ), "", null ) ).Run () );
		Assert.Empty ( new Filler ( clusters, Room ( Points ( 0, 0, 6, 0, 6, 3.2, 0, 3.2 ), "", null ) ).Run () );
	}

	[Fact]
	public void ClustersHoldOneLayoutEachAtTheSizesItWasSeenAt ()
	{
		const string Sofa = "Sofa::::A", Lamp = "Lamp::::A";
		var byCorner = Room ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ), "P1.rvt", null, Block ( new Point3d ( 0.5, 0.5, 0 ), X, Y, Z, Sofa ) );
		var inMiddle = Room ( Points ( 0, 0, 4.2, 0, 4.2, 3.2, 0, 3.2 ), "P2.rvt", null,
			Block ( new Point3d ( 2.1, 1.6, 0 ), X, Y, Z, Sofa ), Block ( new Point3d ( 0.3, 2.9, 0 ), X, Y, Z, Lamp ) );
		var byCornerLarger = Room ( Points ( 10, 0, 14.4, 0, 14.4, 3.3, 10, 3.3 ), "P3.rvt", null, Block ( new Point3d ( 10.5, 0.5, 0 ), X, Y, Z, Sofa ) );

		// byCorner and byCornerLarger share a cluster (sizes 4 and 4.4) that holds only the sofa;
		// the sofa-and-lamp room forms a cluster of its own.
		var clusters = CreateDataset.ClusterUniqueRooms ( [byCorner, inMiddle, byCornerLarger] );

		Assert.Equal ( [2, 1], clusters.Select ( c => c.GetDocumentsCount () ) );
		Assert.Equal ( [4, 4.4], clusters[0].Statistics.GlobalSegmentSizes[0] );
		Assert.Equal ( [Sofa], clusters[0].Content.OfType<Dictionary<string, HashSet<TransformNameKey>>> ().SelectMany ( c => c.Values.SelectMany ( k => k ) ).Select ( k => k.Name ) );

		// Every candidate for the 4.2 x 3.1 target is a lone sofa; the two-piece layout of the
		// sofa-and-lamp room is never proposed.
		var candidates = new Filler ( clusters, Room ( Points ( 0, 0, 4.2, 0, 4.2, 3.1, 0, 3.1 ), "", null ) ).Run ().SelectMany ( g => g ).ToList ();
		Assert.NotEmpty ( candidates );
		Assert.All ( candidates, c => Assert.Equal ( Sofa, Assert.Single ( c.ContentElements ).Name ) );
	}

	[Fact]
	public void ScorePartsFollowNeighboursExampleLengthsAndCurrentProject ()
	{
		var clusters = CreateDataset.ClusterUniqueRooms ( Examples (), "P2.rvt" );
		var target = Room ( Points ( 20, 20, 24.2, 20, 24.2, 23.2, 20, 23.2 ), "", [25, 0, 0, 0] );
		var candidates = new Filler ( clusters, target ).Run ()[0];

		var best = candidates[0].Score;
		// Neighbour 25 against the examples' mean 50 / 3 on segment 0, no neighbour elsewhere.
		Assert.Equal ( (50.0 / 3 / 25 + 3) / 4, best.ContextualArea, 9 );
		// Closest example is the 4 x 3 room: 1 - (0.2 / 4 + 0.2 / 3) / 2.
		Assert.Equal ( 1 - (0.05 + 0.2 / 3) / 2, best.DistanceToExamples, 9 );
		// Equals 1 / 3, with one room from the current project among the cluster's three.
		Assert.Equal ( 1.0 / 3, best.CurrentProject, 9 );
		Assert.Equal ( (best.ContextualArea + best.DistanceToExamples + best.CurrentProject) / 3, best.GetAverage (), 9 );
		// Anchored at the top wall the neighbour faces an empty wall and a neighbour meets none.
		Assert.Equal ( 0.5, candidates[^1].Score.ContextualArea, 9 );

		// Each pair scores smaller over larger and two zeros score 1: 2 / 4 = 0.5 and 1, mean
		// 0.75.
		Assert.Equal ( 0.75, ArraySimilarity.Similarity ( [2, 0], [4, 0] ), 9 );
		Assert.Equal ( 0.5, ArraySimilarity.Similarity ( [2], [[2, 6]] ), 9 );
	}

	[Fact]
	public void AnchorFramesAreMirroredOnClockwiseWalks ()
	{
		// The same rectangle walked counterclockwise and clockwise, plus a triangle with a 3-4-5
		// first edge, to get non-axis directions.
		var counterClockwise = new Polygon ( Points ( 0, 0, 4, 0, 4, 3, 0, 3 ) ).CreateAnchorPoints ();
		var clockwise = new Polygon ( Points ( 0, 0, 0, 3, 4, 3, 4, 0 ) ).CreateAnchorPoints ();
		var slanted = new Polygon ( Points ( 0, 0, 3, 4, -1, 7 ) ).CreateAnchorPoints ();

		// Each anchor is corner, unit edge tip, unit into-room tip and up tip; at (4, 3) the edge
		// runs toward -X and into the room is -Y.
		Assert.Equal ( Points ( 0, 0, 1, 0, 0, 1 ).Append ( new Point3d ( 0, 0, 1 ) ), counterClockwise[0].DescriptorPoints );
		Assert.Equal ( Points ( 4, 3, 3, 3, 4, 2 ).Append ( new Point3d ( 4, 3, 1 ) ), counterClockwise[2].DescriptorPoints );
		// Room on the right of a clockwise walk: into the room is +X from the edge going up +Y.
		Assert.Equal ( Points ( 0, 0, 0, 1, 1, 0 ).Append ( new Point3d ( 0, 0, 1 ) ), clockwise[0].DescriptorPoints );
		// The edge (0, 0) to (3, 4) has length 5, giving the direction (0.6, 0.8) and the
		// left-hand perpendicular (-0.8, 0.6) into the counterclockwise room.
		Near ( new Point3d ( 0.6, 0.8, 0 ), slanted[0].DescriptorPoints[1] );
		Near ( new Point3d ( -0.8, 0.6, 0 ), slanted[0].DescriptorPoints[2] );

		// The unit frame at the origin; matching it to each anchor must report a mirror only for
		// the clockwise walk.
		var unit = new DocumentGeometryCurve ( [Point3d.Origin, new Point3d ( 1, 0, 0 ), new Point3d ( 0, 1, 0 ), new Point3d ( 0, 0, 1 )], Guid.NewGuid (), [], false );
		foreach ( var (anchor, mirror) in new[] {(counterClockwise[1], false), (clockwise[1], true), (slanted[2], false)} )
		{
			var match = unit.EqualsIsometrically ( anchor );
			Assert.True ( match.Same );
			Assert.Equal ( mirror, match.Mirror ?? false );
			// The transform must carry all four unit points onto the anchor's four points,
			// mirrored or not.
			var transform = TransformCreation.CreateSingleTransform ( unit, anchor, match );
			for ( var i = 0; i < 4; i++ ) Near ( anchor.DescriptorPoints[i], transform * unit.DescriptorPoints[i] );
		}
	}

	[Fact]
	public void NeighbourSegmentsIntervalsAndPlacementKeysHonourTheirTolerances ()
	{
		var wall = new Line ( 0, 0, 0, 4, 0, 0 );
		Assert.True ( wall.IntersectsLineLevel ( new Line ( 5, 0, 0, 2, 0, 0 ), 0.01 ) ); // overlap, opposite direction
		Assert.True ( wall.IntersectsLineLevel ( new Line ( 4.005, 0, 0, 6, 0, 0 ), 0.01 ) ); // touching end to end
		Assert.True ( wall.IntersectsLineLevel ( new Line ( 1, 0.009, 0, 3, 0.009, 0 ), 0.01 ) ); // off the line within tolerance
		Assert.True ( new Line ( 1, 0, 0, 2, 0, 0 ).IntersectsLineLevel ( wall, 0.01 ) ); // the longer one over the shorter
		Assert.False ( wall.IntersectsLineLevel ( new Line ( 4.02, 0, 0, 6, 0, 0 ), 0.01 ) ); // gap
		Assert.False ( wall.IntersectsLineLevel ( new Line ( 1, 0.02, 0, 3, 0.02, 0 ), 0.01 ) ); // parallel, apart
		Assert.False ( wall.IntersectsLineLevel ( new Line ( 2, 0, 0, 2, 3, 0 ), 0.01 ) ); // crossing at right angles

		var range = new Interval ( 4, 5 );
		// The tolerance widens both ends by 0.01: 3.995 and 5.01 are inside, 3.98 and 5.02 are
		// outside.
		Assert.True ( range.IncludesParameter ( 3.995, 0.01 ) && range.IncludesParameter ( 5.01, 0.01 ) && range.IncludesParameter ( 4.5, 0 ) );
		Assert.False ( range.IncludesParameter ( 3.98, 0.01 ) || range.IncludesParameter ( 5.02, 0.01 ) );

		var key = new TransformNameKey ( Chair, Transform.Translation ( 0.5, 0.5, 0 ) );
		// Two keys 0.005 apart collapse in a HashSet, so the hash must also ignore shifts within
		// tolerance; 0.02, another name, or a mirror keep keys apart.
		var keys = new HashSet<TransformNameKey> {key, new ( Chair, Transform.Translation ( 0.505, 0.5, 0 ) )};
		Assert.Single ( keys );
		Assert.False ( key.Equals ( new TransformNameKey ( Chair, Transform.Translation ( 0.52, 0.5, 0 ) ) ) );
		Assert.False ( key.Equals ( new TransformNameKey ( "Desk::::A", Transform.Translation ( 0.5, 0.5, 0 ) ) ) );
		Assert.False ( key.Equals ( new TransformNameKey ( Chair, Transform.Mirror ( new Point3d ( 0.5, 0.5, 0 ), Vector3d.XAxis ) ) ) );
	}
}
