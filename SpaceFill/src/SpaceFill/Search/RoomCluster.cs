namespace SpaceFill.Search;

/// <summary>
/// Rooms of one layout at several sizes: their statistics and, per corner k, each content name
/// with the set of placements seen relative to anchor k (null for a corner without content).
/// </summary>
public class RoomCluster ( RoomClusterStatistics statistics, Dictionary<string, HashSet<TransformNameKey>>?[] content )
{
	public RoomClusterStatistics Statistics { get; set; } = statistics;
	public Dictionary<string, HashSet<TransformNameKey>>?[] Content { get; set; } = content;

	/// <summary>
	/// The number of rooms in the cluster.
	/// </summary>
	public int GetDocumentsCount ()
	{
		return this.Statistics.Occurence.Length;
	}
}
