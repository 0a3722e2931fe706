using Autodesk.Revit.UI;

namespace SpaceFillRevit2026
{
    public class App
    {
        /// <summary>
        /// The running Revit session, for the pane's reads outside an external event.
        /// </summary>
        public static UIApplication? CurrentUIApplication { get; set; }

        /// <summary>
        /// The one pane, created by its provider when Revit first shows it.
        /// </summary>
        internal static DockablePane.DockablePane? dockablePane;

        public static DockablePane.DockablePane? GetDockablePane()
        {
            return dockablePane;
        }
    }
}
