using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using PluginUtils;
using SpaceFillRevit2026.Commands;
using SpaceFillRevit2026.Commands.Interpolate;
using SpaceFillRevit2026.DockablePane;
using SpaceFillRevit2026.EventManager;

namespace SpaceFillRevit2026
{
    /// <summary>
    /// The add-in's start, named by SpaceFill.addin: registers the pane, joins the document-changed
    /// event to the auto-suggest manager and offers the commands on one ribbon panel.
    /// </summary>
    public class App : IExternalApplication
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

        public Result OnStartup(UIControlledApplication application)
        {
            Utilities.EnsureAppDataFolderExistence(AppNames.SpaceFill);
            application.RegisterDockablePane(DockablePaneIdProvider.PaneId, "SpaceFill", new DockablePaneProvider());
            application.ControlledApplication.DocumentChanged += Manager.OnControlledApplicationDocumentChanged;
            application.Idling += OnIdling;

            RibbonPanel panel = application.CreateRibbonPanel("SpaceFill");
            string assemblyPath = typeof(App).Assembly.Location;
            panel.AddItem(new PushButtonData("SpaceFillFill", "Fill Room", assemblyPath, typeof(FillCommand).FullName));
            panel.AddItem(new PushButtonData("SpaceFillParameterDiff", "Parameter Diff", assemblyPath, typeof(ParameterDiffCommand).FullName));
            panel.AddItem(new PushButtonData("SpaceFillShowPane", "SpaceFill", assemblyPath, typeof(ShowPaneCommand).FullName));
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            application.ControlledApplication.DocumentChanged -= Manager.OnControlledApplicationDocumentChanged;
            application.Idling -= OnIdling;
            return Result.Succeeded;
        }

        /// <summary>
        /// Shows the pane (its provider creates it the first time) and returns it.
        /// </summary>
        internal static DockablePane.DockablePane? ShowPane(UIApplication uiApp)
        {
            CurrentUIApplication = uiApp;
            uiApp.GetDockablePane(DockablePaneIdProvider.PaneId)?.Show();
            return dockablePane;
        }

        private static void OnIdling(object? sender, IdlingEventArgs e)
        {
            CurrentUIApplication = sender as UIApplication;
        }

        private class DockablePaneProvider : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data)
            {
                dockablePane = new DockablePane.DockablePane();
                data.FrameworkElement = dockablePane;
            }
        }
    }
}
