// Stand-in for Revit's API (Autodesk.Revit.DB.Structure): Revit can't be had here. Only the members
// the add-in calls.
namespace Autodesk.Revit.DB.Structure;

public enum StructuralType
{
    NonStructural,
}
