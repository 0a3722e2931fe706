using Chonk.Geometry;
using Newtonsoft.Json;

namespace SpaceFill;

/// <summary>
/// A furniture family type: its names, the family file it loads from (null when the type was not
/// found, empty for an in-place family) and its top outlines in the family's own coordinates.
/// </summary>
public class FamilySymbolData ( string symbolName, string typeName, string? familyPath, List<Polygon> drawing )
{
	public string SymbolName { get; set; } = symbolName;
	public string TypeName { get; set; } = typeName;
	public string? FamilyPath { get; set; } = familyPath;
	public List<Polygon> Drawing { get; set; } = drawing;

	/// <summary>
	/// The name block instances of this type carry, "Family::::Type".
	/// </summary>
	[JsonIgnore]
	public string FullName => this.SymbolName + "::::" + this.TypeName;
}
