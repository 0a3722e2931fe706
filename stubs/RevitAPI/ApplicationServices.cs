// Stand-in for Revit's API (Autodesk.Revit.ApplicationServices): Revit can't be had here. Only the
// members the add-in calls; the host's plain work done for real.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices;

public class Application
{
    /// <summary>Opens the document saved under the path (Document.SaveAs); throws when there is none.</summary>
    public Document OpenDocumentFile(string path) => Document.Open(path);
}
