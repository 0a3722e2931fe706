/*
 * Window that keeps a room library file and its cluster display in step. It loads the saved data
 * set, lists its projects and reacts to project list events. Every handler ends by re-reading the
 * library from disk and re-clustering its rooms.
 */
using Chonk.Geometry;
using SpaceFill;
using SpaceFill.Search;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Rhino.Geometry;

namespace SpaceFillUI
{
    public partial class ProjectManagerWindow : Window
    {
        private readonly string _roomLibraryPath;
        /// <summary>
        /// Optional; when null, newly added projects only trigger a refresh.
        /// </summary>
        private readonly System.Action<List<string>> _processNewProjectsCallback;

        public ProjectManagerWindow(string roomLibraryPath, System.Action<List<string>> processNewProjectsCallback = null, bool showProjects = true)
        {
            InitializeComponent();
            _roomLibraryPath = roomLibraryPath;
            _processNewProjectsCallback = processNewProjectsCallback;
            
            // Load data set and set projects
            SourceData existingData = IO.LoadDataSet(_roomLibraryPath);
            // Projects are derived from the rooms in the library file, not stored separately.
            List<string> projects = IO.GetUniqueProjectPaths(existingData);
            projectManagerView.SetProjects(projects);

            // Subscribe to events
            projectManagerView.ProjectManagerControl.ProjectsChanged += OnProjectsChanged;
            projectManagerView.ProjectManagerControl.ProjectRemoved += OnProjectRemoved;
            projectManagerView.ProjectManagerControl.NewProjectsAdded += OnNewProjectsAdded; // Subscribe

            // The same window is reused as a rooms-only browser when projects are hidden.
            if (!showProjects)
            {
                // Hide the projects panel and adjust Clusters panel
                projectManagerView.HideProjectsPanel();
                this.Title = "SpaceFill Rooms";
            }

            RefreshClusters();
        }

        private void OnProjectsChanged(List<string> projects)
        {
            RefreshClusters();
        }

        private void OnNewProjectsAdded(List<string> newProjectPaths)
        {
            // Invoke the callback to process new projects
            _processNewProjectsCallback?.Invoke(newProjectPaths);
            // Refresh runs after the callback so that anything the callback has written to the
            // library by then is reflected in the clusters.
            RefreshClusters();
        }

        private void OnProjectRemoved(string projectPath)
        {
            // Load data and remove rooms from this project
            SourceData existingData = IO.LoadDataSet(_roomLibraryPath);
            // Rooms are matched to the project by path, ignoring case, so differing capitalisation
            // still removes them.
            existingData.Rooms = existingData.Rooms.Where(r => !r.FilePath.Equals(projectPath, System.StringComparison.OrdinalIgnoreCase)).ToList();
            // Must be saved before refreshing, because RefreshClusters reloads from disk rather
            // than using this in-memory copy.
            IO.SaveDataSet(_roomLibraryPath, existingData);
            
            RefreshClusters();
        }

        private void RefreshClusters()
        {
            // Always reloads from disk so the view matches what handlers have just saved.
            SourceData existingData = IO.LoadDataSet(_roomLibraryPath);
            if (existingData.Rooms.Any())
            {
                var clusters = CreateDataset.ClusterUniqueRooms(existingData.Rooms);
                projectManagerView.ProjectManagerControl.UpdateClusters(existingData.Rooms, clusters, existingData.FamilySymbols);
            }
            else
            {
                // Empty lists are passed, not skipped, so clusters from a previous library state
                // are cleared.
                projectManagerView.ProjectManagerControl.UpdateClusters(
                    new List<RevitRoomSimplified>(),
                    new List<RoomCluster>(),
                    new List<FamilySymbolData>()
                );
            }
        }
    }
} 
