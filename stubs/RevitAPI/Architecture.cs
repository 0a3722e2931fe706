// Stand-in for Revit's API (Autodesk.Revit.DB.Architecture): Revit can't be had here. Only the
// members the add-in calls, as plain holders a test can build.
namespace Autodesk.Revit.DB.Architecture;

/// <summary>
/// A room: its name (also its ROOM_NAME parameter), its boundary loops at the walls' centre lines
/// and finish faces, and, once placed, its location point. It reaches Height above its boundary.
/// </summary>
public class Room : Element
{
    public Room(string name = "Room")
    {
        Name = name;
        Parameters.Add(new Parameter(new Definition("Name"), name, BuiltInParameter.ROOM_NAME));
    }

    public IList<IList<BoundarySegment>> CenterBoundary { get; set; } = new List<IList<BoundarySegment>>();
    public IList<IList<BoundarySegment>> FinishBoundary { get; set; } = new List<IList<BoundarySegment>>();
    public double Height { get; set; } = 10;

    public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
        options.SpatialElementBoundaryLocation == SpatialElementBoundaryLocation.Center ? CenterBoundary : FinishBoundary;

    /// <summary>Whether a placed room holds the point: inside its finish outline, outside its holes, within its height.</summary>
    public bool IsPointInRoom(XYZ point)
    {
        if (Location is not LocationPoint || FinishBoundary.Count == 0)
            return false;
        var baseZ = Boundaries.BaseZ(FinishBoundary);
        return point.Z >= baseZ - 1e-9 && point.Z <= baseZ + Height && Boundaries.ContainsXY(FinishBoundary, point);
    }
}
