using Chonk.Geometry;
using Rhino.Geometry;

namespace SpaceFill.Search;

/// <summary>
/// Figures of a cluster's rooms, each room's outline aligned to the first room's corners. Per
/// segment arrays are indexed [segment][room].
/// </summary>
public class RoomClusterStatistics
{
	/// <summary>
	/// The aligned outlines, each moved so that its first anchor sits on the unit frame.
	/// </summary>
	private readonly List<Polygon> _outlines;

	public RoomClusterStatistics ( double[] angleSequence, List<Polygon> alignedOutlines, double[][] averageAreaConnectingRooms,
		bool[] inCurrentProject, int[] occurence )
	{
		this.AngleSequence = angleSequence;
		this.AverageAreaConnectingRooms = averageAreaConnectingRooms;
		this.InCurrentProject = inCurrentProject;
		this.Occurence = occurence;

		this.GlobalSegmentSizes = Enumerable.Range ( 0, angleSequence.Length )
			.Select ( segment => alignedOutlines
				.Select ( outline => outline.Explode ().ElementAt ( segment ).Length )
				.ToArray () )
			.ToArray ();

		this._outlines = alignedOutlines
			.Select ( static outline =>
			{
				var copy = outline.DeepCopy ();
				var anchor = GeometryUtils.GetTransformFromUnitFrame ( copy.CreateAnchorPoints ()[0].DescriptorPoints );
				copy.Transform ( GeometryUtils.GetTransformFromAnchorToContent ( anchor, Transform.Identity ) );
				return copy;
			} )
			.ToList ();
	}

	/// <summary>
	/// Interior angle per corner, from the cluster's first room.
	/// </summary>
	public double[] AngleSequence { get; }

	/// <summary>
	/// Length of each segment in each room.
	/// </summary>
	public double[][] GlobalSegmentSizes { get; }

	/// <summary>
	/// Mean neighbour area at each segment of each room.
	/// </summary>
	public double[][] AverageAreaConnectingRooms { get; }

	/// <summary>
	/// Per room: whether it comes from the current project.
	/// </summary>
	public bool[] InCurrentProject { get; }

	/// <summary>
	/// Per room: how many scanned rooms it stands for.
	/// </summary>
	public int[] Occurence { get; }

	/// <summary>
	/// Per segment, the range from the shortest to the longest length seen there.
	/// </summary>
	public Interval[] GetSegmentLengthsSequence ()
	{
		return this.GlobalSegmentSizes
			.Select ( static lengths => new Interval ( lengths.Min (), lengths.Max () ) )
			.ToArray ();
	}

	/// <summary>
	/// npoints outlines that morph from each room's outline to the next and from the last back to
	/// the first, all with the first anchor on the unit frame.
	/// </summary>
	public List<Polygon> GetInterpolationPolygons ( int npoints )
	{
		var count = this._outlines.Count;
		var polygons = new List<Polygon> ();

		for ( var index = 0; index < npoints; index++ )
		{
			var position = (double) index * count / npoints;
			var from = (int) Math.Floor ( position );
			var share = position - from;
			var start = this._outlines[from].Points;
			var end = this._outlines[(from + 1) % count].Points;

			polygons.Add ( new Polygon ( start
				.Select ( ( point, pointIndex ) => point + (end[pointIndex] - point) * share )
				.ToList () ) );
		}

		return polygons;
	}
}
