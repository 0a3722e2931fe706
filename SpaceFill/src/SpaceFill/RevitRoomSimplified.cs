using Chonk.DocumentGeometries;
using Chonk.Geometry;

namespace SpaceFill;

/// <summary>
/// A room as the library keeps it: finish outline, neighbour areas per segment, furniture
/// placements, name and the project file it came from.
/// </summary>
public class RevitRoomSimplified ( Polygon finish, double[] averageAreaConnectingRoomOnSegments,
	List<DocumentGeometryBlockInstance> furniture, string? name, string filePath )
{
	public Polygon Finish { get; set; } = finish;
	public double[] AverageAreaConnectingRoomOnSegments { get; set; } = averageAreaConnectingRoomOnSegments;
	public List<DocumentGeometryBlockInstance> Furniture { get; set; } = furniture;
	public string? Name { get; set; } = name;
	public string FilePath { get; set; } = filePath;

	/// <summary>
	/// How many scanned rooms this one stands for; DeduplicateRooms adds the count of each room it
	/// drops as a duplicate of this one.
	/// </summary>
	public int Occurence { get; set; } = 1;
}
