using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SpaceFillRevit2026
{
    internal static class RevitUtils
    {
        /// <summary>
        /// The level of the view (a plan's level); null for a view that has none.
        /// </summary>
        internal static ElementId? GetCurrentLevelId(View view)
        {
            return view?.GenLevel?.Id;
        }

        /// <summary>
        /// The level of the view; when it has none, null, after telling the user if asked to.
        /// </summary>
        internal static Level? GetCurrentLevel(Document doc, View view, bool promptUserIfNotFound)
        {
            Level? level = view?.GenLevel;
            if (level == null && promptUserIfNotFound)
            {
                TaskDialog.Show("SpaceFill", $"The view \"{view?.Name}\" of {GetDisplayPath(doc)} has no level. Open a floor plan to work on its level.");
            }
            return level;
        }

        /// <summary>
        /// The document's file path, or its title while it is not saved.
        /// </summary>
        internal static string GetDisplayPath(Document doc)
        {
            return string.IsNullOrEmpty(doc.PathName) ? doc.Title : doc.PathName;
        }
    }
}
