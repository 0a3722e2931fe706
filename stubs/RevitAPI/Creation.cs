// Stand-in for Revit's API (Autodesk.Revit.Creation): Revit can't be had here. Only the members the
// add-in calls; the host's plain work done for real.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation;

public class Document
{
    private readonly DB.Document document;

    internal Document(DB.Document document)
    {
        this.document = document;
    }

    /// <summary>
    /// Places the given unplaced room, or a new one when null, in the circuit: it takes the
    /// circuit's boundaries and a location inside it, at the circuit's base.
    /// </summary>
    public Room NewRoom(Room room, PlanCircuit circuit)
    {
        var placed = room ?? new Room();
        placed.CenterBoundary = circuit.CenterBoundary;
        placed.FinishBoundary = circuit.FinishBoundary;
        placed.Location = new LocationPoint(circuit.PointInsideAtBase);
        if (placed.Document != document)
            document.Add(placed);
        return placed;
    }

    /// <summary>
    /// Places an instance of the active type at the point, facing +Y with its hand along +X, in
    /// the open transaction.
    /// </summary>
    public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
    {
        if (!symbol.IsActive)
            throw new InvalidOperationException("The family type is not active.");
        if (document.OpenTransaction == null)
            throw new InvalidOperationException("The document has no open transaction.");
        return document.Add(new FamilyInstance(symbol) { Location = new LocationPoint(location), Category = symbol.Category });
    }

    /// <summary>
    /// Places an instance as above at the point, on the level: it takes the level's id.
    /// </summary>
    public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
    {
        FamilyInstance instance = NewFamilyInstance(location, symbol, structuralType);
        instance.LevelId = level.Id;
        return instance;
    }
}
