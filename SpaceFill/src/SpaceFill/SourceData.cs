namespace SpaceFill;

/// <summary>
/// The room library: learnt rooms and the furniture types their layouts use.
/// </summary>
public class SourceData ( List<RevitRoomSimplified> rooms, List<FamilySymbolData> familySymbols )
{
	public List<RevitRoomSimplified> Rooms { get; set; } = rooms;
	public List<FamilySymbolData> FamilySymbols { get; set; } = familySymbols;
}
