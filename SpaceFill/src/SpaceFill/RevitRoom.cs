using Chonk.DocumentGeometries;

namespace SpaceFill;

/// <summary>
/// A room as scanned from a model: its outer loop, its holes, what stands in it, its name and its
/// element id (null for a room that only existed during the scan).
/// </summary>
public class RevitRoom ( RoomBoundaryPolygon outer, List<RoomBoundaryPolygon> holes, List<IDocumentGeometry> furniture,
	List<IDocumentGeometry> doors, string? name, long? id )
{
	public RoomBoundaryPolygon Outer { get; set; } = outer;
	public List<RoomBoundaryPolygon> Holes { get; set; } = holes;
	public List<IDocumentGeometry> Furniture { get; set; } = furniture;
	public List<IDocumentGeometry> Doors { get; set; } = doors;
	public string? Name { get; set; } = name;
	public long? Id { get; set; } = id;

	/// <summary>
	/// Mean area of the neighbouring rooms per segment of the centre-line outline; 0 where a
	/// segment has no neighbour.
	/// </summary>
	public double[] AverageAreaConnectingRoomOnSegments { get; set; } = [];

	/// <summary>
	/// Keeps what a layout is learnt from: a copy of the finish outline, the neighbour areas, the
	/// block instances among the furniture and the name. The file path is left empty.
	/// </summary>
	public RevitRoomSimplified ToSimplified ()
	{
		return new RevitRoomSimplified ( this.Outer.Finish.DeepCopy (), this.AverageAreaConnectingRoomOnSegments,
			this.Furniture.OfType<DocumentGeometryBlockInstance> ().ToList (), this.Name, string.Empty );
	}
}
