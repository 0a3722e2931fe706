using Chonk;
using Chonk.DocumentGeometries;
using Chonk.Geometry;
using Rhino.Geometry;
using SpaceFill.Search;
using Utils;

namespace SpaceFill;

/// <summary>
/// Turns scanned rooms into the library's rooms and groups those into clusters of one layout.
/// </summary>
public static class CreateDataset
{
	/// <summary>
	/// Keeps the rooms that can teach a layout, a finish outline of at least three corners and
	/// furniture, as simplified rooms.
	/// </summary>
	public static List<RevitRoomSimplified> CreateValidRooms ( List<RevitRoom> rooms )
	{
		return rooms
			.Where ( static room => room.Outer.Finish.Points.Count >= 3 &&
			                        room.Furniture.OfType<DocumentGeometryBlockInstance> ().Any () )
			.Select ( static room => room.ToSimplified () )
			.ToList ();
	}

	/// <summary>
	/// Keeps the first of rooms whose outlines agree under some shift or reflection of the corners
	/// and whose furniture stands at the same places relative to the corners; the kept room's
	/// Occurence grows by each dropped room's.
	/// </summary>
	public static List<RevitRoomSimplified> DeduplicateRooms ( List<RevitRoomSimplified> rooms )
	{
		var kept = new List<RevitRoomSimplified> ();

		foreach ( var room in rooms )
		{
			var same = kept.FirstOrDefault ( keptRoom => IsSameRoom ( keptRoom, room ) );

			if ( same != null )
			{
				same.Occurence += room.Occurence;
				continue;
			}

			kept.Add ( room );
		}

		return kept;
	}

	/// <summary>
	/// Groups rooms of one layout: under some shift or reflection their interior angle sequences
	/// agree and their furniture placements are exactly the cluster's content. Each room joins the
	/// first cluster it fits, aligned by the qualifying variant whose segment lengths are closest to
	/// the cluster's first room; a room that fits none starts a cluster. A room from
	/// currentProjectPath counts as in the current project.
	/// </summary>
	public static List<RoomCluster> ClusterUniqueRooms ( List<RevitRoomSimplified> rooms, string? currentProjectPath = null )
	{
		var groups = new List<ClusterGroup> ();

		foreach ( var room in rooms )
		{
			var joined = false;

			foreach ( var group in groups )
			{
				if ( TryJoin ( group, room ) )
				{
					joined = true;
					break;
				}
			}

			if ( joined ) continue;

			var newGroup = new ClusterGroup ( room.Finish.GetInteriorAngles (), room.Finish.Points.Count );
			newGroup.Add ( room, room.Finish, 0, GetPlacements ( room.Finish, room.Furniture ) );
			groups.Add ( newGroup );
		}

		return groups
			.Select ( group => new RoomCluster (
				new RoomClusterStatistics ( group.AngleSequence, group.Outlines, group.GetAreasPerSegment (),
					group.Rooms.Select ( room => currentProjectPath != null &&
					                             string.Equals ( room.FilePath, currentProjectPath, StringComparison.OrdinalIgnoreCase ) )
						.ToArray (),
					group.Rooms.Select ( static room => room.Occurence ).ToArray () ),
				group.Content ) )
			.ToList ();
	}

	private static bool TryJoin ( ClusterGroup group, RevitRoomSimplified room )
	{
		if ( room.Finish.Points.Count != group.AngleSequence.Length ) return false;

		var referenceLengths = GetSegmentLengths ( group.Outlines[0] );
		var variants = room.Finish.CreateShiftAndReflectionVariants ().ToList ();
		var contentCount = group.Content.Sum ( static lookup => lookup?.Values.Sum ( static keys => keys.Count ) ?? 0 );
		var bestIndex = -1;
		var bestDeviation = double.MaxValue;
		List<(int Corner, TransformNameKey Key)>? bestPlacements = null;

		for ( var index = 0; index < variants.Count; index++ )
		{
			var variant = variants[index];
			if ( !variant.GetInteriorAngles ().SameWithSameLength ( group.AngleSequence, Common.EqualDoubles, Globals.absoluteTolerance ) )
				continue;

			var placements = GetPlacements ( variant, room.Furniture );
			if ( placements.Count != contentCount ||
			     !placements.All ( placement => group.Content[placement.Corner] is { } lookup &&
			                                    lookup.TryGetValue ( placement.Key.Name, out var keys ) &&
			                                    keys.Contains ( placement.Key ) ) )
				continue;

			var lengths = GetSegmentLengths ( variant );
			var deviation = lengths.Select ( ( length, segment ) => Math.Abs ( length / referenceLengths[segment] - 1 ) ).Sum ();

			if ( deviation < bestDeviation - Globals.absoluteTolerance )
			{
				bestIndex = index;
				bestDeviation = deviation;
				bestPlacements = placements;
			}
		}

		if ( bestIndex < 0 ) return false;

		group.Add ( room, variants[bestIndex], bestIndex, bestPlacements! );
		return true;
	}

	/// <summary>
	/// Same corner count, and some shift or reflection of the second outline has the first's
	/// angles and segment lengths and puts the same furniture at the same places relative to the
	/// corners.
	/// </summary>
	private static bool IsSameRoom ( RevitRoomSimplified room, RevitRoomSimplified other )
	{
		if ( room.Finish.Points.Count != other.Finish.Points.Count || room.Furniture.Count != other.Furniture.Count ) return false;

		var angles = room.Finish.GetInteriorAngles ();
		var lengths = GetSegmentLengths ( room.Finish );
		var placements = GetPlacements ( room.Finish, room.Furniture );

		foreach ( var variant in other.Finish.CreateShiftAndReflectionVariants () )
		{
			if ( !variant.GetInteriorAngles ().SameWithSameLength ( angles, Common.EqualDoubles, Globals.absoluteTolerance ) ) continue;
			if ( !GetSegmentLengths ( variant ).SameWithSameLength ( lengths, Common.EqualDoubles, Globals.absoluteTolerance ) ) continue;

			var remaining = GetPlacements ( variant, other.Furniture );
			var allFound = true;

			foreach ( var placement in placements )
			{
				var found = remaining.FindIndex ( candidate => candidate.Corner == placement.Corner && candidate.Key.Equals ( placement.Key ) );

				if ( found < 0 )
				{
					allFound = false;
					break;
				}

				remaining.RemoveAt ( found );
			}

			if ( allFound ) return true;
		}

		return false;
	}

	private static double[] GetSegmentLengths ( Polygon polygon )
	{
		return polygon.Explode ().Select ( static segment => segment.Length ).ToArray ();
	}

	/// <summary>
	/// Each block instance goes to the corner nearest its location; its placement there is
	/// inverse(anchor's transform) * its own transform, both from the unit frame.
	/// </summary>
	private static List<(int Corner, TransformNameKey Key)> GetPlacements ( Polygon outline, List<DocumentGeometryBlockInstance> furniture )
	{
		var anchorTransforms = outline.CreateAnchorPoints ()
			.Select ( static anchor => GeometryUtils.GetTransformFromUnitFrame ( anchor.DescriptorPoints ) )
			.ToList ();
		var placements = new List<(int Corner, TransformNameKey Key)> ();

		foreach ( var item in furniture )
		{
			var location = item.DescriptorPoints[0];
			var corner = Enumerable.Range ( 0, outline.Points.Count )
				.MinBy ( index => new Point2d ( outline.Points[index] ).DistanceTo ( new Point2d ( location ) ) );
			var placement = GeometryUtils.GetTransformFromAnchorToContent ( anchorTransforms[corner],
				GeometryUtils.GetTransformFromUnitFrame ( item.DescriptorPoints ) );

			placements.Add ( (corner, new TransformNameKey ( item.Name, placement )) );
		}

		return placements;
	}

	/// <summary>
	/// A cluster while it is built: its rooms, their aligned outlines, the variant each was aligned
	/// by and the content gathered so far.
	/// </summary>
	private class ClusterGroup ( double[] angleSequence, int cornerCount )
	{
		public double[] AngleSequence { get; } = angleSequence;
		public List<RevitRoomSimplified> Rooms { get; } = new ();
		public List<Polygon> Outlines { get; } = new ();
		public Dictionary<string, HashSet<TransformNameKey>>?[] Content { get; } = new Dictionary<string, HashSet<TransformNameKey>>?[cornerCount];
		private readonly List<int> _variantIndexes = new ();

		public void Add ( RevitRoomSimplified room, Polygon outline, int variantIndex, List<(int Corner, TransformNameKey Key)> placements )
		{
			this.Rooms.Add ( room );
			this.Outlines.Add ( outline );
			this._variantIndexes.Add ( variantIndex );

			foreach ( var (corner, key) in placements )
			{
				var lookup = this.Content[corner] ??= new Dictionary<string, HashSet<TransformNameKey>> ();
				if ( !lookup.TryGetValue ( key.Name, out var keys ) ) lookup[key.Name] = keys = new HashSet<TransformNameKey> ();
				keys.Add ( key );
			}
		}

		/// <summary>
		/// Neighbour areas [segment][room], each room's read through its variant: variant v below n
		/// starts at corner v, so its segment s is the room's segment v + s; variant n + j is the
		/// walk from corner j reversed, whose segment s is the room's segment j - 2 - s (mod n). A
		/// segment the room has no area for reads 0.
		/// </summary>
		public double[][] GetAreasPerSegment ()
		{
			var count = this.AngleSequence.Length;

			return Enumerable.Range ( 0, count )
				.Select ( segment => this.Rooms
					.Select ( ( room, roomIndex ) =>
					{
						var variant = this._variantIndexes[roomIndex];
						var source = variant < count
							? (variant + segment) % count
							: ((variant - count - 2 - segment) % count + 2 * count) % count;
						var areas = room.AverageAreaConnectingRoomOnSegments;
						return source < areas.Length ? areas[source] : 0;
					} )
					.ToArray () )
				.ToArray ();
		}
	}
}
