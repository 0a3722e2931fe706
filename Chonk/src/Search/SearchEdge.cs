namespace Chonk.Search;

/// <summary>
/// Edge payload holding the length, the category-pair key and the group id. Ids are reassigned
/// during grouping.
/// </summary>
public class SearchEdge
{
    public SearchEdge(double distance)
    {
        Distance = distance;
    }

    /// <summary>
    /// What is cost to cross over this edge.
    /// </summary>
    private double Distance { get; set; }
    /// <summary>
    /// Value, which identifies the pair of geometry categories the edge connects.
    /// </summary>
    private int Group { get; set; }
    /// <summary>
    /// Belongs to a group of certain index.
    /// </summary>
    private int EdgeId { get; set; }

    internal double GetDistance() => Distance;

    internal int GetGroup() => Group;

    internal void SetGroup(int value) => Group = value;

    internal int GetEdgeId() => EdgeId;

    internal void SetEdgeId(int value) => EdgeId = value;
}
