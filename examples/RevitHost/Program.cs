// Plays Revit's part with the stand-in for Revit's API (stubs/): builds a small document, starts the
// add-in through its IExternalApplication, raises one document change as Revit does after an edit,
// runs the queued external events as Revit's idle loop does, and shuts the add-in down.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using SpaceFillRevit2026;
using SpaceFillRevit2026.DockablePane;

// A level with a plan view, a furnished room and an empty one.
var doc = new Document();
var level = doc.Add(new Level { Name = "Level 1" });
doc.ActiveView = doc.Add(new View { Name = "Level 1 plan", GenLevel = level });
var chairFamily = doc.Add(new Family { Name = "Chair", Category = new Category(BuiltInCategory.OST_Furniture) });
var chairType = doc.Add(new FamilySymbol(chairFamily, "Oak") { Category = chairFamily.Category });
var office = AddRoom("Office", 0, 0, 4, 3);
doc.Add(new FamilyInstance(chairType) { Location = new LocationPoint(new XYZ(1, 1, 0)), Category = chairFamily.Category, LevelId = level.Id });
var storage = AddRoom("Storage", 5, 0, 9, 3);
Console.WriteLine($"Document: level \"{level.Name}\", rooms \"{office.Name}\" (a chair) and \"{storage.Name}\" (empty).");

var uiApp = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };
var controlled = new UIControlledApplication(uiApp);
var app = new App();

Console.WriteLine($"OnStartup: {app.OnStartup(controlled)}");
Console.WriteLine($"  pane registered: \"{uiApp.GetDockablePane(DockablePaneIdProvider.PaneId)?.Title}\"");
foreach (var panel in controlled.GetRibbonPanels())
    foreach (PushButton button in panel.GetItems())
        Console.WriteLine($"  ribbon panel \"{panel.Name}\": button \"{button.ItemText}\" runs {button.ClassName}");

// The user edits the empty room; Revit reports the change to whoever subscribed.
var edit = new DocumentChangedEventArgs(doc, UndoOperation.NoOperation, new List<ElementId>(), new List<ElementId> { storage.Id }, new List<ElementId>());
controlled.ControlledApplication.RaiseDocumentChanged(edit);
Console.WriteLine($"Document changed (room \"{storage.Name}\" edited): {ExternalEvent.PendingCount} external event(s) queued");

Console.WriteLine("Idle loop runs the queued external events:");
foreach (string line in ExternalEvent.RunQueued(uiApp))
    Console.WriteLine($"  {line.TrimEnd()}");
Console.WriteLine($"  App.CurrentUIApplication kept current: {App.CurrentUIApplication == uiApp}");

Console.WriteLine($"OnShutdown: {app.OnShutdown(controlled)}");
controlled.ControlledApplication.RaiseDocumentChanged(edit);
Console.WriteLine($"Document changed after shutdown: {ExternalEvent.PendingCount} external event(s) queued");

Room AddRoom(string name, double x0, double y0, double x1, double y1)
{
    IList<IList<BoundarySegment>> Loop(double d)
    {
        var corners = new[] { new XYZ(x0 - d, y0 - d, 0), new XYZ(x1 + d, y0 - d, 0), new XYZ(x1 + d, y1 + d, 0), new XYZ(x0 - d, y1 + d, 0) };
        return new List<IList<BoundarySegment>> { corners.Select((p, i) => new BoundarySegment(new Line(p, corners[(i + 1) % 4]))).ToList() };
    }
    doc.get_PlanTopology(level).Circuits.Add(new PlanCircuit(Loop(0.1), Loop(0)));
    return doc.Add(new Room(name) { CenterBoundary = Loop(0.1), FinishBoundary = Loop(0), Location = new LocationPoint(new XYZ(x0 + 0.5, y0 + 0.5, 0)), LevelId = level.Id });
}
