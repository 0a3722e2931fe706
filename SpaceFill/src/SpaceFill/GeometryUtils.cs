using Chonk;
using Chonk.DocumentGeometries;
using Chonk.Geometry;
using Chonk.GroupingByMulti;
using Rhino.Geometry;

namespace SpaceFill;

public static class GeometryUtils
{
	/// <summary>
	/// One anchor per corner i, four points each: the corner, one unit along the edge to corner
	/// i + 1, one unit into the room at right angles to that edge, one unit up. A clockwise walk
	/// has the room on its right, so its anchors are mirror images of a counter-clockwise walk's.
	/// </summary>
	public static List<DocumentGeometryCurve> CreateAnchorPoints ( this Polygon polygon )
	{
		var clockwise = polygon.IsClockwise ();
		var anchors = new List<DocumentGeometryCurve> ();

		for ( var index = 0; index < polygon.Points.Count; index++ )
		{
			var corner = polygon.Points[index];
			var along = polygon.Points[(index + 1) % polygon.Points.Count] - corner;
			along.Unitize ();

			var inward = clockwise
				? Vector3d.CrossProduct ( along, Vector3d.ZAxis )
				: Vector3d.CrossProduct ( Vector3d.ZAxis, along );
			inward.Unitize ();

			anchors.Add ( new DocumentGeometryCurve ( new[] {corner, corner + along, corner + inward, corner + Vector3d.ZAxis},
				Guid.NewGuid (), Array.Empty<GeometryType> (), false ) );
		}

		return anchors;
	}

	/// <summary>
	/// True where the value lies in the interval or at most tolerance outside it.
	/// </summary>
	public static bool IncludesParameter ( this Interval interval, double value, double tolerance )
	{
		return value >= interval.Min - tolerance && value <= interval.Max + tolerance;
	}

	/// <summary>
	/// True where both ends of the other segment lie within tolerance of this segment's line and
	/// the two segments overlap or touch along it.
	/// </summary>
	public static bool IntersectsLineLevel ( this Line line, Line other, double tolerance )
	{
		var direction = line.To - line.From;
		var length = direction.Length;
		direction.Unitize ();

		var alongFrom = (other.From - line.From) * direction;
		var alongTo = (other.To - line.From) * direction;

		if ( (other.From - line.From - direction * alongFrom).Length > tolerance ) return false;
		if ( (other.To - line.From - direction * alongTo).Length > tolerance ) return false;

		return Math.Max ( alongFrom, alongTo ) >= -tolerance && Math.Min ( alongFrom, alongTo ) <= length + tolerance;
	}

	/// <summary>
	/// The transform that carries the unit frame (origin and one unit along X, Y and Z) onto four
	/// frame points, mirrored where they form a left-handed frame.
	/// </summary>
	internal static Transform GetTransformFromUnitFrame ( Point3d[] framePoints )
	{
		var unitFrame = new DocumentGeometryCurve (
			new[] {new Point3d (), new Point3d ( 1, 0, 0 ), new Point3d ( 0, 1, 0 ), new Point3d ( 0, 0, 1 )},
			Guid.NewGuid (), Array.Empty<GeometryType> (), false );
		var frame = new DocumentGeometryCurve ( framePoints, Guid.NewGuid (), Array.Empty<GeometryType> (), false );

		return TransformCreation.CreateSingleTransform ( unitFrame, frame, unitFrame.EqualsIsometrically ( frame ) );
	}

	/// <summary>
	/// The placement of an item relative to an anchor: inverse(anchor) * item.
	/// </summary>
	internal static Transform GetTransformFromAnchorToContent ( Transform anchor, Transform content )
	{
		anchor.TryGetInverse ( out var inverse );
		return inverse * content;
	}
}
