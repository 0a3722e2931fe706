using Autodesk.Revit.UI;

namespace SpaceFillRevit2026.DockablePane;

/// <summary>
/// The id under which the pane is registered with Revit and looked up again.
/// </summary>
public static class DockablePaneIdProvider
{
    public static readonly DockablePaneId PaneId = new DockablePaneId(new Guid("5C8E2B1D-7F43-4A9E-B6D1-3E0A9C4F2B71"));
}
