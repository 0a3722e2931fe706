// Stand-in for Revit's API (Autodesk.Revit.ApplicationServices): Revit can't be had here. Only the
// members the add-in calls; the host's plain work done for real.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices;

public class Application
{
    /// <summary>Opens the document saved under the path (Document.SaveAs); throws when there is none.</summary>
    public Document OpenDocumentFile(string path) => Document.Open(path);
}

/// <summary>The session's events, as an application sees them at start-up.</summary>
public class ControlledApplication
{
    public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

    /// <summary>Raises DocumentChanged, as Revit does after a transaction is committed, undone or redone.</summary>
    public void RaiseDocumentChanged(DocumentChangedEventArgs e) => DocumentChanged?.Invoke(this, e);
}
