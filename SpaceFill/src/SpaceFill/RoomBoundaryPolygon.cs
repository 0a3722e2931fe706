using Chonk.Geometry;

namespace SpaceFill;

/// <summary>
/// One boundary loop of a room, at the wall centre line and at the wall finish faces.
/// </summary>
public class RoomBoundaryPolygon ( Polygon center, Polygon finish )
{
	public Polygon Center { get; set; } = center;
	public Polygon Finish { get; set; } = finish;
}
