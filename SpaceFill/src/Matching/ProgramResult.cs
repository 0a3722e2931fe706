/*
 * Holds a level number with an array of lookups from string keys to TransformNameKey sets.
 */
using SpaceFill.Search;

namespace Matching;

internal class ProgramResult(int level, Dictionary<string, HashSet<TransformNameKey>>[] buckets)
{
	public int Level { get; set; } = level;
	public Dictionary<string, HashSet<TransformNameKey>>[] Buckets { get; set; } = buckets;
}
