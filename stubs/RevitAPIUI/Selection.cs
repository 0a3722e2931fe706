// Stand-in for Revit's API (Autodesk.Revit.UI.Selection, Autodesk.Revit.UI.Events): Revit can't be
// had here. Only the members the add-in calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The elements the user has selected in the document's view.</summary>
    public class Selection
    {
        private List<ElementId> ids = new();

        public ICollection<ElementId> GetElementIds() => ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => ids = elementIds.ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }
}
