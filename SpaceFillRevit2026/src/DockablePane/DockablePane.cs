/*
 * Hosts a Revit dockable pane with tabs for comparing two floors, comparing two elements'
 * parameters, matching settings, licensing, a room library, command feedback and picking a
 * generated layout. Button handlers only record what is needed in fields and raise an
 * ExternalEvent. The matching handler later calls back into a public Execute method that runs
 * inside Revit's API context and may open transactions. Results go back to the WPF controls
 * through Dispatcher.Invoke. The floor comparison keeps shared state between calls: the current
 * and selected levels, the view last highlighted and the list of overridden element ids. Clearing
 * always resets overrides from that list, so it must match what was actually coloured.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;
using System.Runtime.InteropServices;
using SpaceFillRevit2026.Commands.Compare;
using System.Xml.Serialization;
using System.IO;
using Application = Autodesk.Revit.ApplicationServices.Application;
using StorageType = Autodesk.Revit.DB.StorageType;
using ConverterRevit;
using SpaceFill;
using SpaceFill.Fill;
using SpaceFillRevit2026.Settings;
using System.Windows.Controls.Primitives;
using SharedLicensing;
using PluginUtils;
using Chonk.Diff;
using Chonk;
using System.Diagnostics.CodeAnalysis;
using Chonk.Geometry;
using System.Windows.Documents;
using System.Windows.Input;
using SpaceFillRevit2026.Commands.Interpolate;
using Chonk.DocumentGeometries;
using SpaceFill.Search;
using Rhino.Geometry;
using SpaceFillUI;
using System.Threading.Tasks;

namespace SpaceFillRevit2026.DockablePane
{
    public partial class DockablePane : UserControl
    {
        /// <summary>
        /// Each ExternalEvent wraps a handler that holds this pane. Raising the event defers the
        /// work until Revit can run API calls, and the handler then invokes the matching Execute
        /// method on this instance.
        /// </summary>
        private ExternalEvent compareFloorsEvent;
        private CompareFloorsEventHandler compareFloorsHandler;
        private ExternalEvent clearHighlightsEvent;
        private ClearHighlightsEventHandler clearHighlightsHandler;

        /// <summary>
        /// Level of the active view, taken when floors are loaded. It is the "past" side of the
        /// diff and is excluded from the comparison dropdown.
        /// </summary>
        private Autodesk.Revit.DB.Level currentLevel;
        /// <summary>
        /// Level chosen in the dropdown. It stays null, and the compare button disabled, until an
        /// item carrying a Level in its Tag is selected.
        /// </summary>
        private Autodesk.Revit.DB.Level selectedComparisonLevel;
        /// <summary>
        /// View whose overrides are tracked in comparisonHighlightedIds. While that list is
        /// non-empty it is not moved to another view, so a later clear targets the right view.
        /// </summary>
        private Autodesk.Revit.DB.View lastActiveView;
        /// <summary>
        /// Ids of every element whose graphics were overridden by the last comparison.
        /// HighlightDiffElements fills it, and ClearComparisonHighlights resets those overrides and
        /// then empties it.
        /// </summary>
        private List<ElementId> comparisonHighlightedIds = new List<ElementId>();
        /// <summary>
        /// The two elements given to ShowParameterDiff. CompareElementParameters does nothing while
        /// either is null, and the clear button sets both back to null.
        /// </summary>
        private Element parameterComparisonElement1;
        private Element parameterComparisonElement2;
        /// <summary>
        /// Every instance and type parameter row from the last comparison. The two filtered
        /// collections below are rebuilt from it whenever the show-all/different/same filter
        /// changes.
        /// </summary>
        private ObservableCollection<ParameterDifference> allParameterDifferences = new ObservableCollection<ParameterDifference>();
        /// <summary>
        /// Bound as ItemsSource in the constructor. It is cleared and refilled in place rather than
        /// replaced, so the list views keep their binding.
        /// </summary>
        private ObservableCollection<ParameterDifference> filteredInstanceParameters = new ObservableCollection<ParameterDifference>();
        private ObservableCollection<ParameterDifference> filteredTypeParameters = new ObservableCollection<ParameterDifference>();
        /// <summary>
        /// Set by SetLicenseProperties, and also by a successful sign-up. CheckLicenseForCommand
        /// reads it to gate commands.
        /// </summary>
        private bool isLicenseValid;
        /// <summary>
        /// Project paths waiting for ExecuteProcessProjects. They are stored here because the
        /// library view's callback runs outside the Revit API context.
        /// </summary>
        private List<string> pendingProjectsToProcess = new List<string>();

        // Candidates from room layout
        private List<List<Candidate>> currentCandidates;
        /// <summary>
        /// State kept from ShowLayoutOptions until ExecuteAddLayout places the chosen candidate.
        /// ExecuteAddLayout sets all of these back to null after a successful add.
        /// </summary>
        private Polygon currentFinishTarget;
        private List<FamilySymbolData> currentFamilySymbols;
        private Document currentDocument;
        private SourceData currentSourceData;
        private ExternalEvent addLayoutEvent;
        private AddLayoutEventHandler addLayoutHandler;
        /// <summary>
        /// Candidate picked on a layout card. It is set just before addLayoutEvent is raised and
        /// read when that event runs.
        /// </summary>
        private Candidate selectedCandidate;
        /// <summary>
        /// When true, ExecuteAddLayout hides the pane after adding a layout. It then resets the
        /// flag, so the request applies to a single add.
        /// </summary>
        private bool closePaneAfterSelection;
        

        // Imports
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        #region Settings Properties
        /// <summary>
        /// Read from SettingsManager on each access rather than cached. After
        /// ResetSettingsButton_Click replaces the settings object, every later access sees the new
        /// one.
        /// </summary>
        private SpaceFillRevit2026.Settings.Settings currentSettings => SpaceFillRevit2026.Settings.SettingsManager.CurrentSettings;
        #endregion

        /// <summary>
        /// Library tab content. It is built once in the constructor from the room library dataset
        /// on disk.
        /// </summary>
        private ProjectManagerView libraryProjectManagerView;
        private ExternalEvent processProjectsEvent;
        private ProcessProjectsEventHandler processProjectsHandler;

        /// <summary>
        /// Creates the four handler/event pairs before wiring the lifecycle events. Loaded,
        /// IsVisibleChanged and Unloaded all depend on those events existing.
        /// </summary>
        public DockablePane()
        {
            InitializeComponent();
            compareFloorsHandler = new CompareFloorsEventHandler(this);
            compareFloorsEvent = ExternalEvent.Create(compareFloorsHandler);
            clearHighlightsHandler = new ClearHighlightsEventHandler(this);
            clearHighlightsEvent = ExternalEvent.Create(clearHighlightsHandler);
            addLayoutHandler = new AddLayoutEventHandler(this);
            addLayoutEvent = ExternalEvent.Create(addLayoutHandler);
            processProjectsHandler = new ProcessProjectsEventHandler(this);
            processProjectsEvent = ExternalEvent.Create(processProjectsHandler);
            IsVisibleChanged += DockablePane_IsVisibleChanged;
            Unloaded += DockablePane_Unloaded;
            Loaded += DockablePane_Loaded;
            // The list views are bound to collections that are mutated in place.
            // ApplyParameterFilter never replaces them, so this binding holds for the life of the
            // pane.
            InstanceParametersListView.ItemsSource = filteredInstanceParameters;
            TypeParametersListView.ItemsSource = filteredTypeParameters;
            InitializeLibraryTab();
        }

        /// <summary>
        /// Loads the room library dataset, shows its unique project paths, and hooks the view's
        /// remove and add callbacks back into this pane.
        /// </summary>
        private void InitializeLibraryTab()
        {
            libraryProjectManagerView = new ProjectManagerView();

            string roomLibraryDatasetPath = Utils.RoomLibraryPath;
            SourceData sourceData = IO.LoadDataSet(roomLibraryDatasetPath);
            List<string> projectPaths = IO.GetUniqueProjectPaths(sourceData);
            libraryProjectManagerView.SetProjects(projectPaths);
            libraryProjectManagerView.HideClustersPanel();
            libraryProjectManagerView.SetProjectsTitle("Library");
            // Clustering runs only when the dataset has rooms. With an empty library the clusters
            // panel stays hidden and receives no data.
            if (sourceData.Rooms.Any())
            {
                List<RoomCluster> clusters = CreateDataset.ClusterUniqueRooms(sourceData.Rooms);
                libraryProjectManagerView.UpdateClusters(sourceData.Rooms, clusters, sourceData.FamilySymbols);
            }
            // Removal is handled immediately because it only rewrites the dataset file. Additions
            // need Revit to read project files, so they go through the process-projects event.
            libraryProjectManagerView.SubscribeToEvents(
                existingProjectPath => OnLibraryProjectRemoved(existingProjectPath),
                newProjectPaths => OnLibraryNewProjectsAdded(newProjectPaths));

            LibraryTabContent.Content = libraryProjectManagerView;
        }

        /// <summary>
        /// Reloads the dataset and keeps only rooms whose FilePath differs from the removed path,
        /// ignoring case. For example, rooms from "C:\A.rvt" also match a removal of "c:\a.rvt".
        /// The result is saved back to the same library path.
        /// </summary>
        private void OnLibraryProjectRemoved(string projectPath)
        {
            string roomLibraryPath = Utils.RoomLibraryPath;
            SourceData dataset = IO.LoadDataSet(roomLibraryPath);
            dataset.Rooms = dataset.Rooms.Where(r => !r.FilePath.Equals(projectPath, StringComparison.OrdinalIgnoreCase)).ToList();
            IO.SaveDataSet(roomLibraryPath, dataset);
        }

        /// <summary>
        /// Stores the new paths and raises the external event. ExecuteProcessProjects then runs
        /// once Revit offers an API context.
        /// </summary>
        private void OnLibraryNewProjectsAdded(List<string> newProjectPaths)
        {
            // Process on next Idle frame so the Revit API is available
            pendingProjectsToProcess = newProjectPaths;
            processProjectsEvent.Raise();
        }

        /// <summary>
        /// Runs in the API context. It returns at once when nothing is pending, otherwise it
        /// processes the queued paths into the room library and then reopens the project manager
        /// dialog.
        /// </summary>
        public void ExecuteProcessProjects(UIApplication app)
        {
            if (pendingProjectsToProcess == null || !pendingProjectsToProcess.Any())
                return;

            string roomLibraryPath = Utils.RoomLibraryPath;
            List<string> projectPaths = pendingProjectsToProcess;
            ProjectLibraryManager.ProcessNewProjects(app.Application, roomLibraryPath, projectPaths);
            // The pending list is emptied after processing, so a second raise of the event with no
            // new additions returns at the guard above.
            pendingProjectsToProcess.Clear();

            // The dialog is created on the pane's UI thread and owned by the pane's window. It is
            // given OnLibraryNewProjectsAdded, so projects added there go through this same queue.
            Dispatcher.Invoke(() =>
            {
                var window = new ProjectManagerWindow(roomLibraryPath, OnLibraryNewProjectsAdded, false)
                {
                    Owner = Window.GetWindow(this)
                };
                window.ShowDialog();
            });
        }

        /// <summary>
        /// Settings and license controls are set up on Loaded. The XAML controls they touch are
        /// only guaranteed to exist by then.
        /// </summary>
        private void DockablePane_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeSettingsUI();
            InitializeLicenseUI();
        }

        /// <summary>
        /// Acts only when the pane becomes visible and an application is available. It then
        /// refreshes the level list and records the active view.
        /// </summary>
        private void DockablePane_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && GetUIApplication() != null)
            {
                LoadFloorsIntoComboBox();
                CheckForViewChange();
            }
        }

        private void DockablePane_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clear highlights when the pane is closed, through the external event, since a
            // transaction can only start in Revit's API context.
            clearHighlightsEvent.Raise();
        }

        /// <summary>
        /// Returns the application stored on App. It may be null before Revit has handed one over,
        /// and callers check for that.
        /// </summary>
        private UIApplication GetUIApplication()
        {
            return App.CurrentUIApplication;
        }

        /// <summary>
        /// Records the active view as lastActiveView, but only while no highlights are tracked.
        /// When the view changed since the last call, the clear button is disabled.
        /// </summary>
        private void CheckForViewChange()
        {
            UIApplication uiApp = GetUIApplication();
            if (uiApp?.ActiveUIDocument?.Document == null)
                return;
            View currentActiveView = uiApp.ActiveUIDocument.Document.ActiveView;
            // While highlights are tracked, lastActiveView stays the view they were applied in, so
            // clearing them (the button, closing the pane, the next compare) resets them there.
            if (comparisonHighlightedIds.Count > 0)
                return;
            // With no tracked highlights there is nothing left to clear in the old view. The list
            // is already empty at this point, so clearing it again changes nothing.
            if (lastActiveView != null && lastActiveView.Id != currentActiveView.Id)
            {
                // Update ClearHighlightsButton state when switching views
                Dispatcher.Invoke(() =>
                {
                    ClearHighlightsButton.IsEnabled = false;
                });
                comparisonHighlightedIds.Clear();
            }
            lastActiveView = currentActiveView;
        }

        /// <summary>
        /// Clears tracked overrides in the active view and also in lastActiveView when that is a
        /// different view. Both are done inside one transaction.
        /// </summary>
        private void ClearAllHighlights()
        {
            UIApplication uiApp = GetUIApplication();
            if (uiApp?.ActiveUIDocument?.Document == null)
                return;

            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                // Starting a transaction here throws when no API context is active, and the outer
                // catch then leaves the highlights in place without any message; so closing the
                // pane (a UI event) clears through clearHighlightsEvent instead.
                using (Transaction transaction = new Transaction(doc, "Clear All Highlights"))
                {
                    transaction.Start();
                    View currentView = doc.ActiveView;
                    ClearComparisonHighlights(currentView);

                    // If the last active view is different, also clear highlights from it
                    if (lastActiveView != null && lastActiveView.Id != currentView.Id)
                    {
                        // A failure in the old view is swallowed so the active view's reset can
                        // still be committed.
                        try
                        {
                            ClearComparisonHighlights(lastActiveView);
                        }
                        catch
                        {
                            // Ignore errors if the view no longer exists or is not accessible
                        }
                    }

                    transaction.Commit();
                }
            }
            catch
            {
                // Ignore errors during cleanup
            }
        }

        /// <summary>
        /// Marshals to the UI thread, so Execute methods running in Revit's API context can call
        /// it.
        /// </summary>
        private void UpdateUI(string resultText)
        {
            Dispatcher.Invoke(() =>
            {
                if (ResultsTextBlock != null)
                {
                    ResultsTextBlock.Text = resultText;
                }
            });
        }

        /// <summary>
        /// Finds the tab whose header text equals tabName exactly. If no header matches, or the
        /// TabControl is not found by name, the selection is left unchanged.
        /// </summary>
        private void SwitchToTab(string tabName)
        {
            var tabControl = FindName("TabControl") as TabControl;
            if (tabControl == null) return;

            foreach (TabItem tabItem in tabControl.Items)
            {
                if (tabItem.Header.ToString() == tabName)
                {
                    tabControl.SelectedItem = tabItem;
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the comparison dropdown from all levels ordered by elevation, leaving out the
        /// current level. It then resets the selection and writes a summary with a per-level
        /// listing to the results text.
        /// </summary>
        private void LoadFloorsIntoComboBox()
        {
            try
            {
                UIApplication uiApp = GetUIApplication();
                if (uiApp?.ActiveUIDocument?.Document == null)
                {
                    UpdateUI("Waiting for Revit document...");
                    return;
                }

                Document doc = uiApp.ActiveUIDocument.Document;
                View activeView = doc.ActiveView;

                // Get the current level properly
                currentLevel = RevitUtils.GetCurrentLevel(doc, activeView, promptUserIfNotFound: true);

                // Get all levels in the document
                var allLevels = new FilteredElementCollector(doc)
                    .OfClass(typeof(Level))
                    .Cast<Level>()
                    .OrderBy(l => l.Elevation)
                    .ToList();

                // This message is overwritten by the final UpdateUI at the end of the try block,
                // unless an exception is thrown first.
                UpdateUI($"Debug: Found {allLevels.Count} total levels in document");

                // Clear the combo box
                FloorComparisonComboBox.Items.Clear();

                int availableLevelsCount = 0;
                string debugInfo = $"Current level: {currentLevel?.Name ?? "NULL"} (ID: {currentLevel?.Id?.Value ?? -1})\n";

                debugInfo += $"All levels:\n";
                // Levels are matched by Id. When no current level was found, every level is added.
                // For example, with levels L1, L2 and L3 and current L2, the dropdown holds L1 and
                // L3.
                foreach (var level in allLevels)
                {
                    debugInfo += $"- {level.Name} (ID: {level.Id.Value})\n";

                    // Add all levels except the current level to the comparison dropdown
                    if (currentLevel == null || level.Id != currentLevel.Id)
                    {
                        var comboBoxItem = new ComboBoxItem
                        {
                            Content = level.Name,
                            Tag = level
                        };
                        FloorComparisonComboBox.Items.Add(comboBoxItem);
                        availableLevelsCount++;
                        debugInfo += $"  -> ADDED to dropdown\n";
                    }
                    else
                    {
                        debugInfo += $"  -> SKIPPED (current level)\n";
                    }
                }

                // Reset selection
                selectedComparisonLevel = null;
                // The rebuilt list has no selection, so a new choice is required before comparing.
                // This stops a Level from an earlier document from staying selected.
                CompareFloorsButton.IsEnabled = false;

                string currentFloorName = currentLevel?.Name ?? "Unknown";
                UpdateUI($"Current floor: {currentFloorName}. " +
                    $"Available floors: {availableLevelsCount}\n\n{debugInfo}");
            }
            catch (Exception ex)
            {
                UpdateUI($"Error loading floors: {ex.Message}");
            }
        }

        /// <summary>
        /// Refresh the floor list - can be called externally when the dockable pane is first shown
        /// </summary>
        public void RefreshFloors()
        {
            // Only reloads the levels; unlike the refresh button it does not check for a view
            // change.
            LoadFloorsIntoComboBox();
        }

        /// <summary>
        /// Records a view change first, so a refresh after switching views both disables the clear
        /// button and re-reads the level of the new view.
        /// </summary>
        private void RefreshFloorsButton_Click(object sender, RoutedEventArgs e)
        {
            CheckForViewChange();
            LoadFloorsIntoComboBox();
        }

        /// <summary>
        /// Enables comparison only for items that carry a Level in their Tag. Clearing the list
        /// fires this handler with no item selected, which disables the button.
        /// </summary>
        private void FloorComparisonComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FloorComparisonComboBox.SelectedItem is ComboBoxItem selectedItem &&
                selectedItem.Tag is Autodesk.Revit.DB.Level selectedLevel)
            {
                selectedComparisonLevel = selectedLevel;
                CompareFloorsButton.IsEnabled = true;
            }
            else
            {
                selectedComparisonLevel = null;
                CompareFloorsButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Comparison needs transactions and view overrides, so the work runs in
        /// ExecuteCompareFloors when Revit raises the event.
        /// </summary>
        private void CompareFloorsButton_Click(object sender, RoutedEventArgs e)
        {
            compareFloorsEvent.Raise();
        }

        private void ClearHighlightsButton_Click(object sender, RoutedEventArgs e)
        {
            clearHighlightsEvent.Raise();
        }

        /// <summary>
        /// Runs in the API context. It resets tracked overrides in the view they were applied to,
        /// falling back to the active view when none was recorded.
        /// </summary>
        public void ExecuteClearHighlights(UIApplication uiApp)
        {
            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                View activeView = doc.ActiveView;
                using (Transaction transaction = new Transaction(doc, "Clear Highlights"))
                {
                    transaction.Start();
                    // After this call the tracked list is empty. CheckForViewChange may therefore
                    // move lastActiveView to the current view again.
                    ClearComparisonHighlights(lastActiveView ?? activeView);
                    transaction.Commit();
                }
                UpdateUI($"Highlights cleared.");
            }
            catch (Exception ex)
            {
                UpdateUI($"Error clearing highlights: {ex.Message}");
            }
        }

        /// <summary>
        /// Diffs the elements of the current and selected levels and colours the results in the
        /// active view. Earlier highlights are cleared in the same transaction, and the counts are
        /// reported in the results text.
        /// </summary>
        public void ExecuteCompareFloors(UIApplication uiApp)
        {
            // Both levels come from UI state captured before the event was raised. Levels of
            // another document than uiApp's (floors not refreshed after a switch) are not used.
            if (selectedComparisonLevel == null || currentLevel == null || !currentLevel.Document.Equals(uiApp.ActiveUIDocument?.Document))
            {
                UpdateUI("No comparison floor selected or current floor not found.");
                return;
            }

            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                View activeView = doc.ActiveView;
                View highlightedView = lastActiveView ?? activeView;
                // The tracked ids and view are copied before ClearComparisonHighlights empties the
                // list. This lets the catch block restore them when the transaction is rolled
                // back.
                List<ElementId> highlightedIds = comparisonHighlightedIds.ToList();
                // New highlights are applied to the active view, so that view becomes the one
                // later clears must target.
                lastActiveView = activeView;
                FilterByCategory filter =
                    new FilterByCategory(Utils.supportedCategories);

                // ONE Revit transaction for everything
                using (Transaction transaction = new Transaction(doc, "Compare Floors"))
                {
                    transaction.Start();
                    try
                    {
                        // Old overrides are cleared in the view where they were applied, which may
                        // differ from the active view where new ones are set next.
                        ClearComparisonHighlights(highlightedView);

                        Diff diff = CreateDiff(doc, filter);

                        // The diff reports elements by Guid. ToElementId maps each one back to a
                        // Revit id so the view can override it.
                        List<ElementId> addedElementIds = diff.Added.Select(guid => guid.ToElementId()).ToList();
                        List<ElementId> removedElementIds = diff.Removed.Select(guid => guid.ToElementId()).ToList();
                        // Both ends (Target and Source) of each isometric pair are coloured; the
                        // scaled list below takes only Target. The result text counts pairs.
                        List<ElementId> inferredIsometricElementIds = diff.InferredIsometricallyTransformed.Select(dt => dt.Target.ToElementId()).ToList();
                        inferredIsometricElementIds.AddRange(diff.InferredIsometricallyTransformed.Select(dt => dt.Source.ToElementId()).ToList());
                        // For example, three isometric pairs and two scaled elements colour 3×2+2
                        // = 8 elements blue. The text reports 3 isometric transforms and 2 scaled
                        // ones.
                        List<ElementId> inferredScaledElementIds = diff.InferredUniformlyScaledTransformed.Select(dt => dt.Target.ToElementId()).ToList();

                        // This call appends to comparisonHighlightedIds, which
                        // ClearComparisonHighlights has just emptied. The list then holds only
                        // this run's ids.
                        HighlightDiffElements(activeView, addedElementIds, removedElementIds, inferredIsometricElementIds, inferredScaledElementIds);
                        string resultText = $"Comparison between {currentLevel.Name} and {selectedComparisonLevel.Name}:\n" +
                                           $"• Added elements: {addedElementIds.Count}\n" +
                                           $"• Removed elements: {removedElementIds.Count}\n" +
                                           $"• Inferred isometric transforms: {diff.InferredIsometricallyTransformed.Count}\n" +
                                           $"• Inferred scaled transforms: {inferredScaledElementIds.Count}";

                        UpdateUI(resultText);
                        // Update ClearHighlightsButton state
                        Dispatcher.Invoke(() =>
                        {
                            // The button reflects whether any override actually succeeded, not
                            // whether the diff was empty.
                            ClearHighlightsButton.IsEnabled = comparisonHighlightedIds.Count > 0;
                        });
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        UpdateUI($"Error comparing floors: {ex.Message}");
                        // The transaction is rolled back rather than committed, which restores the
                        // earlier highlights, so their tracking is restored with them.
                        transaction.RollBack();
                        // Restores the pre-compare snapshot, matching the overrides that the
                        // rollback brings back.
                        comparisonHighlightedIds = highlightedIds;
                        lastActiveView = highlightedView;
                        Dispatcher.Invoke(() => ClearHighlightsButton.IsEnabled = comparisonHighlightedIds.Count > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as the transaction failing to
                // start. In that case no tracked state has been changed.
                UpdateUI($"Error during floor comparison: {ex.Message}");
            }
        }

        /// <summary>
        /// Collects supported instances on both levels and builds geometries for them. Those of the
        /// selected level are moved vertically onto the current level, and both sets go to the
        /// classifier.
        /// </summary>
        private Diff CreateDiff(Document doc, FilterByCategory filter)
        {
            IList<ElementId> elementIdsPast = filter.GetAllInstancesFromDocument(doc, currentLevel);
            IList<ElementId> elementIdsPresent = filter.GetAllInstancesFromDocument(doc, selectedComparisonLevel);
            // For example, a current level at 12.0 and a comparison level at 3.0 give an offset of
            // 9.0. The selected level's geometry is then raised by 9.0 to overlap the current
            // level's geometry.
            double verticalOffset = currentLevel.Elevation - selectedComparisonLevel.Elevation;
            List<IDocumentGeometry> pastGeometries = Utils.CreateDocumentGeometries(doc, elementIdsPast.ToList(), 0);
            List<IDocumentGeometry> presentGeometries =
                Utils.CreateDocumentGeometries(doc, elementIdsPresent.ToList(), verticalOffset);
            // Only the shifted comparison-level geometries are flagged External; those of the
            // current level keep their default.
            for (int i = 0; i < presentGeometries.Count; ++i)
            {
                // This will allow us to use these floors' elements as external elements
                presentGeometries[i].External = true;
            }

            Classifier classifier = new Classifier();

            // Sets of the Guids on each level are built from the element ids. They are passed
            // alongside the geometries for the classifier to use.
            var existingIdsPast = elementIdsPast.Select(id => id.ToGuid()).ToHashSet();
            var existingIdsPresent = elementIdsPresent.Select(id => id.ToGuid()).ToHashSet();

            // Invert the naming convention here
            return classifier.Run(presentGeometries.ToArray(), pastGeometries.ToArray(), existingIdsPresent, existingIdsPast);
        }

        /// <summary>
        /// Builds three override styles and applies them per element. Added elements get green
        /// lines, removed get red, and isometric and scaled both get blue. Each uses weight 4 and
        /// 50% surface transparency.
        /// </summary>
        private void HighlightDiffElements(View activeView, List<ElementId> addedElementIds, List<ElementId> removedElementIds, List<ElementId> inferredIsometricElementIds, List<ElementId> inferredScaledElementIds)
        {
            // Create override settings for highlighting
            // Green for added elements
            OverrideGraphicSettings addedOverrides = new OverrideGraphicSettings();
            addedOverrides.SetProjectionLineColor(new Autodesk.Revit.DB.Color(0, 255, 0));
            addedOverrides.SetProjectionLineWeight(4);
            addedOverrides.SetSurfaceTransparency(50);

            // Red for removed elements
            OverrideGraphicSettings removedOverrides = new OverrideGraphicSettings();
            removedOverrides.SetProjectionLineColor(new Autodesk.Revit.DB.Color(255, 0, 0));
            removedOverrides.SetProjectionLineWeight(4);
            removedOverrides.SetSurfaceTransparency(50);

            // Blue for inferred elements
            OverrideGraphicSettings inferredIsometricOverrides = new OverrideGraphicSettings();
            inferredIsometricOverrides.SetProjectionLineColor(new Autodesk.Revit.DB.Color(0, 0, 255));
            inferredIsometricOverrides.SetProjectionLineWeight(4);
            inferredIsometricOverrides.SetSurfaceTransparency(50);

            // Apply green overrides to added elements
            foreach (ElementId elementId in addedElementIds)
            {
                try
                {
                    // An id is tracked only after its override succeeds. Elements that throw are
                    // neither coloured nor later cleared.
                    activeView.SetElementOverrides(elementId, addedOverrides);
                    comparisonHighlightedIds.Add(elementId);
                }
                catch { /* Skip invalid elements */ }
            }

            // Apply red overrides to removed elements
            foreach (ElementId elementId in removedElementIds)
            {
                try
                {
                    activeView.SetElementOverrides(elementId, removedOverrides);
                    comparisonHighlightedIds.Add(elementId);
                }
                catch { /* Skip invalid elements */ }
            }

            // Apply blue overrides to inferred elements, isometric and scaled
            foreach (ElementId elementId in inferredIsometricElementIds.Concat(inferredScaledElementIds))
            {
                try
                {
                    // Scaled ids are appended after the isometric ones. An id in several lists
                    // ends up with the style applied last and is tracked once for each success.
                    activeView.SetElementOverrides(elementId, inferredIsometricOverrides);
                    comparisonHighlightedIds.Add(elementId);
                }
                catch { /* Skip invalid elements */ }
            }
        }

        /// <summary>
        /// Resets each tracked element to a default OverrideGraphicSettings in targetView, for ids
        /// still present in that view's document. It then empties the tracking list and disables
        /// the clear button. Must run inside an open transaction.
        /// </summary>
        private void ClearComparisonHighlights(Autodesk.Revit.DB.View targetView)
        {
            List<ElementId> elementsToRemove = new List<ElementId>();
            // Existence is checked against the view's own document, which can differ from the
            // active one after a document switch.
            Autodesk.Revit.DB.Document validatedDoc = targetView.Document;

            foreach (ElementId id in comparisonHighlightedIds)
            {
                try
                {
                    // First check if the element exists in the document
                    if (validatedDoc.GetElement(id) != null)
                    {
                        // A fresh OverrideGraphicSettings carries no overrides, so setting it
                        // removes the colour, line weight and transparency applied earlier.
                        targetView.SetElementOverrides(id, new OverrideGraphicSettings());
                    }
                    else
                    {
                        elementsToRemove.Add(id);
                    }
                }
                catch
                {
                    // If there's any kind of error, mark the element for removal
                    elementsToRemove.Add(id);
                }
            }

            // Clean up any invalid element IDs
            foreach (ElementId invalidId in elementsToRemove)
            {
                comparisonHighlightedIds.Remove(invalidId);
            }

            // Clear the list of highlighted elements after clearing their overrides
            comparisonHighlightedIds.Clear();

            // Update ClearHighlightsButton state
            Dispatcher.Invoke(() =>
            {
                ClearHighlightsButton.IsEnabled = false;
            });
        }

        /// <summary>
        /// Force clear all highlights from all views in the document
        /// </summary>
        public void ForceClearAllHighlights()
        {
            // Unlike ClearComparisonHighlights, this resets the tracked ids in every printable
            // non-template view. It needs an API context because it opens its own transaction.
            UIApplication uiApp = GetUIApplication();
            if (uiApp?.ActiveUIDocument?.Document == null)
                return;

            try
            {
                // Templates and views that cannot be printed are filtered out below.
                Document doc = uiApp.ActiveUIDocument.Document;

                // Get all views in the document
                var allViews = new FilteredElementCollector(doc)
                    .OfClass(typeof(View))
                    .Cast<View>()
                    .Where(v => !v.IsTemplate && v.CanBePrinted)
                    .ToList();

                // A single transaction covers all views. Per-view and per-element errors are
                // swallowed, so one failure does not roll back the others.
                using (Transaction transaction = new Transaction(doc, "Force Clear All Highlights"))
                {
                    transaction.Start();

                    // Clear highlights from all views
                    foreach (View view in allViews)
                    {
                        try
                        {
                            // Clear overrides for all elements that might have been highlighted
                            foreach (ElementId id in comparisonHighlightedIds.ToList())
                            {
                                try
                                {
                                    // The list is iterated through a ToList copy. A failure for
                                    // one id in one view moves on to the next id.
                                    view.SetElementOverrides(id, new OverrideGraphicSettings());
                                }
                                catch
                                {
                                    // Element might not exist in this view or might not be overridable
                                }
                            }
                        }
                        catch
                        {
                            // View might not be accessible or might not support overrides
                        }
                    }

                    transaction.Commit();
                }

                // Clear the tracking list
                comparisonHighlightedIds.Clear();

                // Update ClearHighlightsButton state
                Dispatcher.Invoke(() =>
                {
                    ClearHighlightsButton.IsEnabled = false;
                });

                UpdateUI($"All highlights forcefully cleared from all views.");
            }
            catch (Exception ex)
            {
                UpdateUI($"Error during force clear: {ex.Message}");
            }
        }

        /// <summary>
        /// Syncs the controls from the stored settings before subscribing to their events. This way
        /// the programmatic IsChecked and Value assignments in UpdateSettingsUI do not trigger a
        /// save.
        /// </summary>
        private void InitializeSettingsUI()
        {
            // Ensure controls are initialized before accessing them
            if (ParameterMatchingAll == null || ParameterMatchingNone == null || ParameterMatchingSubSet == null || SimilarityThresholdSlider == null)
            {
                return; // Controls not yet loaded, will be called again later
            }

            // If the controls are not yet created, the method returned above before subscribing.
            // Loaded calls it once the XAML tree exists.
            UpdateSettingsUI();

            // Subscribe to radio button events
            ParameterMatchingAll.Checked += ParameterMatching_Changed;
            ParameterMatchingNone.Checked += ParameterMatching_Changed;
            ParameterMatchingSubSet.Checked += ParameterMatching_Changed;

            // Subscribe to slider events
            SimilarityThresholdSlider.ValueChanged += SimilarityThresholdSlider_ValueChanged;

            // Initialize auto-suggest toggle UI
            UpdateAutoSuggestToggleUI();
        }

        /// <summary>
        /// Pushes current settings into the radio buttons, description text, slider, value text and
        /// auto-suggest toggle. When the handlers are subscribed, the assignments fire them, but
        /// with equal values so nothing is saved.
        /// </summary>
        private void UpdateSettingsUI()
        {
            // Ensure controls are initialized before accessing them
            if (ParameterMatchingAll == null || ParameterMatchingDescText ==
                null || SimilarityThresholdSlider == null)
            {
                return; // Controls not yet loaded
            }

            // Update radio button selection based on current settings
            switch (currentSettings.ParameterMatching)
            {
                case SpaceFillRevit2026.Settings.ParameterMatching.All:
                    ParameterMatchingAll.IsChecked = true;
                    ParameterMatchingDescText.Text = "Compare all element parameters for exact matches";
                    break;
                case SpaceFillRevit2026.Settings.ParameterMatching.None:
                    ParameterMatchingNone.IsChecked = true;
                    ParameterMatchingDescText.Text = "Ignore all element parameters during comparison";
                    break;
                case SpaceFillRevit2026.Settings.ParameterMatching.SubSet:
                    ParameterMatchingSubSet.IsChecked = true;
                    ParameterMatchingDescText.Text = "Compare only a subset of key element parameters";
                    break;
            }

            // Update similarity threshold slider position based on current threshold
            SimilarityThresholdSlider.Value = ThresholdToSliderPosition(currentSettings.SimilarityThreshold);
            // The slider assignment above may not fire ValueChanged when the position is
            // unchanged. The display is therefore updated explicitly here.
            UpdateSimilarityThresholdDisplay(currentSettings.SimilarityThreshold);

            // Update auto-suggest toggle UI
            UpdateAutoSuggestToggleUI();
        }

        /// <summary>
        /// Maps the checked radio button to a ParameterMatching value and its description. It saves
        /// only when the value differs, so re-checking the current option is a no-op.
        /// </summary>
        private void ParameterMatching_Changed(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radioButton && radioButton.IsChecked == true)
            {
                var previousSetting = currentSettings.ParameterMatching;

                if (radioButton == ParameterMatchingAll)
                {
                    currentSettings.ParameterMatching = SpaceFillRevit2026.Settings.ParameterMatching.All;
                    ParameterMatchingDescText.Text = "Compare all element parameters for exact matches";
                }
                else if (radioButton == ParameterMatchingNone)
                {
                    currentSettings.ParameterMatching = SpaceFillRevit2026.Settings.ParameterMatching.None;
                    ParameterMatchingDescText.Text = "Ignore all element parameters during comparison";
                }
                else if (radioButton == ParameterMatchingSubSet)
                {
                    currentSettings.ParameterMatching = SpaceFillRevit2026.Settings.ParameterMatching.SubSet;
                    ParameterMatchingDescText.Text = "Compare only a subset of key element parameters";
                }

                // Only trigger update if setting actually changed
                if (previousSetting != currentSettings.ParameterMatching)
                {
                    OnSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Converts the slider's integer position into one of four thresholds and stores it. It
        /// saves only on a real change, and always copies the value into
        /// Chonk.Globals.absoluteTolerance.
        /// </summary>
        private void SimilarityThresholdSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert slider position to threshold value with discrete steps
            var previousValue = currentSettings.SimilarityThreshold;
            // The slider value is truncated to int, so for example 2.7 becomes position 2, a
            // threshold of 0.01.
            double thresholdValue = SliderPositionToThreshold((int)e.NewValue);
            currentSettings.SimilarityThreshold = thresholdValue;
            UpdateSimilarityThresholdDisplay(thresholdValue);

            // Only trigger update if value actually changed (with small tolerance for floating point comparison)
            if (Math.Abs(previousValue - currentSettings.SimilarityThreshold) > 0.0001)
            {
                OnSettingsChanged();
            }
            // This runs even when nothing changed, so the global tolerance follows the slider
            // after every ValueChanged.
            Chonk.Globals.absoluteTolerance = thresholdValue;
        }

        /// <summary>
        /// Converts slider position (0-3) to discrete threshold value
        /// </summary>
        private double SliderPositionToThreshold(int position)
        {
            // Each position gives a tenfold step: 0 is 0.0001 and 3 is 0.1. Positions outside 0–3
            // fall back to 0.001.
            switch (position)
            {
                case 0: return 0.0001;  // Precise
                case 1: return 0.001;   // Normal
                case 2: return 0.01;    // Loose
                case 3: return 0.1;     // Very Loose
                default: return 0.001;  // Default to Normal
            }
        }

        /// <summary>
        /// Converts threshold value to slider position (0-3)
        /// </summary>
        private int ThresholdToSliderPosition(double threshold)
        {
            // Exact equality works because stored thresholds come from the literals above and
            // round-trip unchanged. Any other value, such as 0.005, maps to position 1.
            if (threshold == 0.0001) return 0;      // Precise = 0
            if (threshold == 0.001)  return 1;      // Normal = 1
            if (threshold == 0.01)   return 2;      // Loose = 2
            if (threshold == 0.1)    return 3;      // Very Loose = 3
            return 1; // Default to Normal
        }

        private void UpdateSimilarityThresholdDisplay(double value)
        {
            // Skips the update until the value text and slider exist, since settings can change
            // before the pane has loaded.
            if (SimilarityThresholdValue == null || SimilarityThresholdSlider == null)
            {
                return; // Controls not yet loaded
            }

            // Display the actual threshold value with fixed decimal places
            SimilarityThresholdValue.Text = value == 0.0001 ? "0.0001" :
                                           value == 0.001 ? "0.001" :
                                           value == 0.01 ? "0.01" :
                                           value == 0.1 ? "0.1" :
                                           value.ToString("F4"); // fallback

            // Update slider position to match current value
            int sliderPosition = this.ThresholdToSliderPosition(value);
            // The four steps show their exact decimals, and other values use F4, so 0.005 shows as
            // "0.0050". SelectionEnd marks the slider up to the position of that value.
            this.SimilarityThresholdSlider.SelectionEnd = sliderPosition;
        }

        /// <summary>
        /// Setting Value fires SimilarityThresholdSlider_ValueChanged, which stores and saves the
        /// threshold; this handler does no more than move the slider.
        /// </summary>
        private void SetPreciseThreshold(object sender, RoutedEventArgs e)
        {
            if (SimilarityThresholdSlider != null)
            {
                SimilarityThresholdSlider.Value = 0; // Precise = position 0
            }
        }

        private void SetNormalThreshold(object sender, RoutedEventArgs e)
        {
            if (SimilarityThresholdSlider != null)
            {
                SimilarityThresholdSlider.Value = 1; // Normal = position 1
            }
        }

        /// <summary>
        /// Moves the slider to position 3, which SliderPositionToThreshold maps to 0.1.
        /// </summary>
        private void SetLooseThreshold(object sender, RoutedEventArgs e)
        {
            if (SimilarityThresholdSlider != null)
            {
                SimilarityThresholdSlider.Value = 3; // Very Loose = position 3
            }
        }

        /// <summary>
        /// Replaces the stored settings with a new object built from fixed defaults: All matching
        /// and a threshold of 0.001. It then re-syncs the controls and saves.
        /// </summary>
        private void ResetSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset to default settings
            var defaultSettings = new SpaceFillRevit2026.Settings.Settings(
                SpaceFillRevit2026.Settings.ParameterMatching.All,
                0.001,
                true);

            // Because currentSettings reads the manager on each access, the UpdateSettingsUI call
            // that follows sees the new object.
            SettingsManager.UpdateSettings(defaultSettings);
            UpdateSettingsUI();
            OnSettingsChanged();
        }

        /// <summary>
        /// Flips AutoSuggest, redraws the toggle and saves. Each click always changes the value, so
        /// no equality check is needed here.
        /// </summary>
        private void AutoSuggestToggle_Click(object sender, MouseButtonEventArgs e)
        {
            // Toggle auto-suggest setting
            currentSettings.AutoSuggest = !currentSettings.AutoSuggest;
            UpdateAutoSuggestToggleUI();
            OnSettingsChanged();
        }

        /// <summary>
        /// The toggle is drawn by hand: a blue background with the thumb on the right means on, and
        /// a light grey background with the thumb on the left means off.
        /// </summary>
        private void UpdateAutoSuggestToggleUI()
        {
            if (AutoSuggestToggle == null || AutoSuggestToggleThumb == null)
            {
                return; // Controls not yet loaded
            }

            bool isEnabled = currentSettings.AutoSuggest;

            // Update toggle background color
            AutoSuggestToggle.Background = new SolidColorBrush(
                isEnabled ? System.Windows.Media.Color.FromRgb(0, 122, 255) : System.Windows.Media.Color.FromRgb(229, 229, 231)
            );

            // Update thumb position
            AutoSuggestToggleThumb.HorizontalAlignment = isEnabled ?
                System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
        }

        /// <summary>
        /// Persists every change at once and echoes the three settings into the results text, with
        /// the threshold in F4 format.
        /// </summary>
        private void OnSettingsChanged()
        {
            SettingsManager.SaveSettings();
            UpdateUI($"Settings updated - Parameter Matching: {currentSettings.ParameterMatching}, " +
                    $"Threshold: {currentSettings.SimilarityThreshold:F4}, " +
                    $"Auto-Suggest: {(currentSettings.AutoSuggest ? "On" : "Off")}");
        }

        /// <summary>
        /// Opens the project manager as a modal dialog. Projects added there go through
        /// OnLibraryNewProjectsAdded and the process-projects event.
        /// </summary>
        private void ViewRoomsButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new ProjectManagerWindow(Utils.RoomLibraryPath, OnLibraryNewProjectsAdded, false)
            {
                Owner = Window.GetWindow(this)
            };
            window.ShowDialog();
        }

        /// <summary>
        /// Get current settings from the dockable pane
        /// </summary>
        public SpaceFillRevit2026.Settings.Settings CurrentSettings => currentSettings;

        // ===== PARAMETER COMPARISON METHODS =====

        /// <summary>
        /// Show parameter differences between two selected elements
        /// </summary>
        public void ShowParameterDiff(Element element1, Element element2)
        {
            // Stores both elements, shows their names and ids, and switches to the "Parameter
            // Diff" tab. It then builds the comparison rows, with all UI updates made on the
            // dispatcher.
            try
            {
                // Store elements for comparison
                parameterComparisonElement1 = element1;
                parameterComparisonElement2 = element2;

                // Update UI immediately
                Dispatcher.Invoke(() =>
                {
                    SelectionInfoText.Text = $"Comparing two {element1.GetType().Name} elements";
                    Element1InfoText.Text = $"{element1.Name ?? "Unnamed"} (ID: {element1.Id.Value})";
                    Element2InfoText.Text = $"{element2.Name ?? "Unnamed"} (ID: {element2.Id.Value})";
                    ElementInfoGrid.Visibility = System.Windows.Visibility.Visible;
                    ClearComparisonButton.Visibility = System.Windows.Visibility.Visible;
                    SwitchToTab("Parameter Diff");
                });

                // Perform comparison
                CompareElementParameters();
            }
            catch (Exception ex)
            {
                UpdateUI($"Error setting up parameter comparison: {ex.Message}");
            }
        }

        // Perform parameter comparison and display results
        private void CompareElementParameters()
        {
            // Builds one row per parameter key across both elements. Instance keys are processed
            // first and then type keys; rows are counted and the active filter is applied.
            if (parameterComparisonElement1 == null || parameterComparisonElement2 == null) return;

            // Clear previous differences
            allParameterDifferences.Clear();
            // Shared across both passes so a key is listed only once. The "[Instance]" and
            // "[Type]" prefixes keep the two sets from colliding.
            var processedParameters = new HashSet<string>();

            try
            {
                // Compare instance parameters
                var instanceParams1 = GetElementParameters(parameterComparisonElement1, false);
                var instanceParams2 = GetElementParameters(parameterComparisonElement2, false);
                // Instance keys that only one element has still produce a row, whose missing side
                // reads "(not present)".
                CompareParameterSets(instanceParams1, instanceParams2, processedParameters, false);

                // Compare type parameters
                var typeParams1 = GetElementParameters(parameterComparisonElement1, true);
                var typeParams2 = GetElementParameters(parameterComparisonElement2, true);
                CompareParameterSets(typeParams1, typeParams2, processedParameters, true);

                // Update UI
                Dispatcher.Invoke(() =>
                {
                    // Counts are taken over all rows, before the filter. For example, 40 rows with
                    // 6 differences give "Found 40 parameters: 6 different, 34 same".
                    var differentCount = allParameterDifferences.Count(p => p.IsDifferent);
                    var sameCount = allParameterDifferences.Count - differentCount;
                    DifferencesCountText.Text = $"Found {allParameterDifferences.Count} parameters: {differentCount} different, {sameCount} same";

                    // Show the parameter differences section
                    ParameterDifferencesSection.Visibility = System.Windows.Visibility.Visible;

                    // Apply filter and show results
                    ApplyParameterFilter();
                });
            }
            catch (Exception ex)
            {
                UpdateUI($"Error comparing parameters: {ex.Message}");
            }
        }

        /// <summary>
        /// Get parameters from an element (instance or type)
        /// </summary>
        private Dictionary<string, string> GetElementParameters(Element element, bool typeParameters)
        {
            // Returns display strings keyed by a prefixed parameter name. For type parameters it
            // reads the element's type, and returns an empty dictionary when the element has no
            // type.
            var parameters = new Dictionary<string, string>();

            try
            {
                // For type parameters, an element with no type has none.
                Element targetElement = typeParameters ?
                    (element.GetTypeId() != ElementId.InvalidElementId ?
                        element.Document.GetElement(element.GetTypeId()) : null) :
                    element;

                // An element without a type contributes no type rows, so its counterpart's type
                // parameters all show "(not present)" on this side.
                if (targetElement == null) return parameters;

                foreach (Parameter param in targetElement.Parameters)
                {
                    if (param != null && param.HasValue)
                    {
                        string paramName = param.Definition?.Name;
                        if (!string.IsNullOrEmpty(paramName))
                        {
                            // Parameters sharing a name overwrite each other under the same key,
                            // so only the last one read is kept.
                            string key = typeParameters ? $"[Type] {paramName}" : $"[Instance] {paramName}";
                            string value = GetParameterValueAsString(param);
                            parameters[key] = value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read failure becomes a single row keyed by an error label with the message as
                // its value, so it shows up in the comparison.
                parameters["Error reading " + (typeParameters ? "type" : "instance") + " parameters"] = ex.Message;
            }

            return parameters;
        }

        /// <summary>
        /// Convert parameter value to readable string
        /// </summary>
        private string GetParameterValueAsString(Parameter param)
        {
            // Formats by storage type. Strings fall back to "(empty)", lengths show in feet with
            // three decimals, other doubles show six decimals, and ids show the referenced
            // element's name.
            try
            {
                switch (param.StorageType)
                {
                    case StorageType.String:
                        return param.AsString() ?? "(empty)";
                    case StorageType.Integer:
                        return param.AsInteger().ToString();
                    case StorageType.Double:
                        // Revit stores lengths in feet internally, so for a length 3.28084 becomes
                        // "3.281 ft". Doubles of other types, such as angles, show their internal
                        // value, for example "1.570796".
                        double value = param.AsDouble();
                        // Convert internal Revit units to feet for display
                        if (param.Definition.GetDataType() == SpecTypeId.Length)
                        {
                            value = UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.Feet);
                            return value.ToString("F3") + " ft";
                        }
                        return value.ToString("F6");
                    case StorageType.ElementId:
                        // An invalid id reads "(none)". An id whose element cannot be found, or
                        // has no name, shows as "Element ID: n".
                        ElementId id = param.AsElementId();
                        if (id == ElementId.InvalidElementId) return "(none)";
                        var element = param.Element.Document.GetElement(id);
                        return element?.Name ?? $"Element ID: {id.Value}";
                    default:
                        // Storage types not handled above use Revit's formatted string, or
                        // "(null)" when there is none.
                        return param.AsValueString() ?? "(null)";
                }
            }
            catch
            {
                return "(error reading value)";
            }
        }

        /// <summary>
        /// Compare two parameter sets
        /// </summary>
        private void CompareParameterSets(Dictionary<string, string> params1, Dictionary<string, string> params2,
            HashSet<string> processedParameters, bool isTypeParameter)
        {
            // Get all parameter keys from both elements
            var allParameterKeys = params1.Keys.Union(params2.Keys).ToList();

            // Walks the union of keys from both elements and adds a row for each key not yet
            // processed. A side lacking the key shows "(not present)".
            foreach (string paramKey in allParameterKeys)
            {
                if (!processedParameters.Contains(paramKey))
                {
                    // Both values are display strings, so equality between the two sides is judged
                    // on formatted text, for example "3.000 ft" against "3.000 ft".
                    string value1 = params1.TryGetValue(paramKey, out string val1) ? val1 : "(not present)";
                    string value2 = params2.TryGetValue(paramKey, out string val2) ? val2 : "(not present)";

                    // Remove the prefix for display
                    string displayName = paramKey.Replace("[Type] ", "").Replace("[Instance] ", "");
                    // The prefix is stripped for display; the row's category and the
                    // isTypeParameter flag keep instance and type rows apart.
                    string parameterType = isTypeParameter ? "Type Parameter" : "Instance Parameter";

                    var parameterDiff = new ParameterDifference(displayName, parameterType, value1, value2, isTypeParameter);
                    allParameterDifferences.Add(parameterDiff);
                    processedParameters.Add(paramKey);
                }
            }
        }

        /// <summary>
        /// Apply parameter filter and update UI
        /// </summary>
        private void ApplyParameterFilter()
        {
            // Clear previous filtered results
            filteredInstanceParameters.Clear();
            filteredTypeParameters.Clear();

            // Apply filter based on selected radio button
            IEnumerable<ParameterDifference> filteredParameters = allParameterDifferences;

            // Picks rows by the checked radio button. When none is checked, all rows are shown, as
            // with "show all".
            if (ShowAllParameters?.IsChecked == true)
            {
                filteredParameters = allParameterDifferences;
            }
            else if (ShowDifferentOnly?.IsChecked == true)
            {
                filteredParameters = allParameterDifferences.Where(p => p.IsDifferent);
            }
            else if (ShowSameOnly?.IsChecked == true)
            {
                filteredParameters = allParameterDifferences.Where(p => !p.IsDifferent);
            }

            // Separate instance and type parameters
            var instanceParams = filteredParameters.Where(p => !p.IsTypeParameter).ToList();
            // Rows are split by IsTypeParameter into the two bound collections. Each section's
            // header count matches what is listed.
            var typeParams = filteredParameters.Where(p => p.IsTypeParameter).ToList();

            // Add to collections
            foreach (var param in instanceParams)
            {
                filteredInstanceParameters.Add(param);
            }
            foreach (var param in typeParams)
            {
                filteredTypeParameters.Add(param);
            }

            // Update section visibility and counts
            Dispatcher.Invoke(() =>
            {
                // Counts and section visibility are updated only when the controls exist; an empty
                // section is collapsed.
                if (InstanceParametersCount != null && TypeParametersCount != null)
                {
                    InstanceParametersCount.Text = $"({instanceParams.Count})";
                    TypeParametersCount.Text = $"({typeParams.Count})";
                }

                if (InstanceParametersSection != null)
                {
                    InstanceParametersSection.Visibility = instanceParams.Any() ?
                        System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }

                if (TypeParametersSection != null)
                {
                    TypeParametersSection.Visibility = typeParams.Any() ?
                        System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Handle parameter filter radio button changes
        /// </summary>
        private void ParameterFilter_Changed(object sender, RoutedEventArgs e)
        {
            // Only apply filter if UI is fully loaded
            if (InstanceParametersCount != null && TypeParametersCount != null)
            {
                // Radio buttons can fire Checked while the XAML is still loading, before the count
                // controls exist. This guard skips filtering until then.
                ApplyParameterFilter();
            }
        }

        /// <summary>
        /// Clear parameter comparison
        /// </summary>
        private void ClearComparisonButton_Click(object sender, RoutedEventArgs e)
        {
            // Drops both elements and all rows and collapses the comparison sections. The pane
            // then looks as it did before any elements were compared.
            parameterComparisonElement1 = null;
            parameterComparisonElement2 = null;
            allParameterDifferences.Clear();
            filteredInstanceParameters.Clear();
            filteredTypeParameters.Clear();

            SelectionInfoText.Text = "No elements selected for comparison";
            ElementInfoGrid.Visibility = System.Windows.Visibility.Collapsed;
            ClearComparisonButton.Visibility = System.Windows.Visibility.Collapsed;
            ParameterDifferencesSection.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Handle expand button clicks for parameter sections
        /// </summary>
        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            // Finds the Border containing the clicked button, then toggles that item's
            // ValuesSection. It rotates the chevron 180° when expanded and back to 0° when
            // collapsed.
            if (sender is Button button)
            {
                // Find the parameter item border that contains this button
                var parameterItemBorder = FindParent<Border>(button);
                if (parameterItemBorder != null)
                {
                    // Find the ValuesSection within this parameter item
                    var valuesSection = FindChild<StackPanel>(parameterItemBorder, "ValuesSection");
                    // Find the ExpandIcon TextBlock and IconRotateTransform
                    var expandIcon = FindChild<TextBlock>(button, "ExpandIcon");
                    var rotateTransform = FindChild<System.Windows.Media.RotateTransform>(button, "IconRotateTransform");

                    // Nothing changes unless both the values panel and the icon are found; a
                    // missing rotate transform only skips the rotation.
                    if (valuesSection != null && expandIcon != null)
                    {
                        // Toggle visibility
                        if (valuesSection.Visibility == System.Windows.Visibility.Collapsed)
                        {
                            valuesSection.Visibility = System.Windows.Visibility.Visible;
                            // Keep the same chevron, add rotation using transform
                            if (rotateTransform != null)
                            {
                                rotateTransform.Angle = 180; // Rotate 180 degrees when expanded
                            }
                        }
                        else
                        {
                            valuesSection.Visibility = System.Windows.Visibility.Collapsed;
                            // Reset rotation when collapsed
                            if (rotateTransform != null)
                            {
                                rotateTransform.Angle = 0; // No rotation when collapsed
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Show command feedback in the dockable pane
        /// </summary>
        public void ShowFeedback(string commandName, string results)
        {
            // Fills the feedback texts and reveals the result and clear sections on the UI thread,
            // so commands can call it from any thread. It then switches to the "Feedback" tab.
            Dispatcher.Invoke(() =>
            {
                FeedbackHeaderText.Text = $"{commandName} Results";
                FeedbackResultsText.Text = results;

                // Show the feedback sections
                FeedbackResultsSection.Visibility = System.Windows.Visibility.Visible;
                FeedbackClearSection.Visibility = System.Windows.Visibility.Visible;

                // Switch to the Feedback tab to show results
                SwitchToTab("Feedback");
            });
        }


        /// <summary>
        /// Clear the feedback results from the dockable pane
        /// </summary>
        private void ClearFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            // Restores the default header and hides the result sections, undoing ShowFeedback.
            FeedbackHeaderText.Text = "Command Feedback";
            FeedbackResultsText.Text = "";
            FeedbackResultsSection.Visibility = System.Windows.Visibility.Collapsed;
            FeedbackClearSection.Visibility = System.Windows.Visibility.Collapsed;
        }

        #region License UI Handlers

        /// <summary>
        /// Set license properties using Licensing.CheckLicense with the specified daysToNotCheck value
        /// </summary>
        /// <param name="daysToNotCheck">Days to not check for online updates</param>
        private void SetLicenseProperties(int daysToNotCheck)
        {
            // Asks the licensing library whether the license is valid, allowing daysToNotCheck
            // days without an online check. The type code 1 is shown as "Pro", any other as
            // "Trial".
            int licenseType;
            isLicenseValid = Licensing.CheckLicense(daysToNotCheck, out licenseType);

            // Set license type text: 1 = Pro, anything else = Trial
            LicenseTypeText.Text = licenseType == 1 ? "Pro" : "Trial";
        }

        /// <summary>
        /// Initialize license UI and check current status
        /// </summary>
        private void InitializeLicenseUI()
        {
            // Check license status on startup
            CheckLicenseStatus(daysToNotCheck: 5);
        }

        /// <summary>
        /// Check current license status and update UI
        /// </summary>
        /// <param name="daysToNotCheck">Days to not check for online updates</param>
        private void CheckLicenseStatus(int daysToNotCheck)
        {
            try
            {
                // Both the check and the UI update run inside Dispatcher.Invoke, because they
                // write to controls. This also holds when the call comes from the background task
                // started by the refresh button.
                Dispatcher.Invoke(() =>
                {
                    SetLicenseProperties(daysToNotCheck);
                    // Update UI based on license status
                    UpdateLicenseUI();
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the Invoke above reach this catch. The error is shown
                // and the sign-up section is offered.
                Dispatcher.Invoke(() =>
                {
                    LicenseStatusText.Text = $"Error checking license: {ex.Message}";
                    ShowSignUpSection();
                });
            }
        }

        /// <summary>
        /// Update license UI based on current status
        /// </summary>
        private void UpdateLicenseUI()
        {
            // An invalid license that exists on disk is treated as expired and offers an upgrade.
            // With no license at all, sign-up is shown and upgrade hidden.
            if (!isLicenseValid)
            {
                if (Licensing.LicenseExists())
                {
                    LicenseStatusText.Text = "License Expired. Upgrade to continue.";
                    ShowUpgradeSection();
                    return;
                }
                LicenseStatusText.Text = "No license found. Sign up for a free trial to get started.";
                ShowSignUpSection();
                HideUpgradeSection();
            }
            else
            {
                // For a valid license the info grid and green "Valid" text are shown.
                // UpdateLicenseUI reads LicenseTypeText, so it must run after SetLicenseProperties
                // has written it.
                LicenseStatusText.Text = "License is valid and active";
                LicenseInfoGrid.Visibility = System.Windows.Visibility.Visible;
                LicenseValidText.Text = "Valid";
                LicenseValidText.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
                HideSignUpSection();

                // Show upgrade section for trial licenses
                if (LicenseTypeText.Text == "Trial")
                {
                    ShowUpgradeSection();
                }
            }
        }

        /// <summary>
        /// Show sign up section
        /// </summary>
        private void ShowSignUpSection()
        {
            SignUpSection.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hide sign up section
        /// </summary>
        private void HideSignUpSection()
        {
            SignUpSection.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Show upgrade section
        /// </summary>
        private void ShowUpgradeSection()
        {
            UpgradeSection.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hide upgrade section
        /// </summary>
        private void HideUpgradeSection()
        {
            UpgradeSection.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Handle refresh license button click
        /// </summary>
        private void RefreshLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides all license sections while checking. daysToNotCheck 0 requests a check without
            // the offline grace period used at startup.
            LicenseStatusText.Text = "Checking license...";
            LicenseInfoGrid.Visibility = System.Windows.Visibility.Collapsed;
            HideSignUpSection();
            HideUpgradeSection();

            // Check license status in a background task
            Task.Run(() => CheckLicenseStatus(daysToNotCheck: 0));
        }

        /// <summary>
        /// Handle sign up button click
        /// </summary>
        private void SignUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Treats placeholder text as empty and rejects an entry that fails validation or has a
            // blank name. It then builds a license input from the email fingerprint, saves it,
            // resets the form and re-checks the license.
            try
            {
                // Create DataEntry object with form data
                DataEntry dataEntry = new()
                {
                    FullName = NameTextBox.Text?.Trim() == "Full Name" ? "" : NameTextBox.Text?.Trim() ?? "",
                    Company = CompanyTextBox.Text?.Trim() == "Company (Optional)" ? "" : CompanyTextBox.Text?.Trim() ?? "",
                    Email = EmailTextBox.Text?.Trim() == "Email Address" ? "" : EmailTextBox.Text?.Trim() ?? ""
                };

                // Validate the data entry
                if (!dataEntry.Successful())
                {
                    MessageBox.Show("Please enter a valid email address", "Invalid Email", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The email check runs first, so a form with both fields wrong only reports the
                // email.
                if (string.IsNullOrWhiteSpace(dataEntry.FullName))
                {
                    MessageBox.Show("Please enter your full name", "Missing Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Create fingerprint using the email
                string fingerprint = PluginUtils.Licensing.FingerPrintCreator.Create(dataEntry.Email);

                // Create proper license Input object using the correct constructor
                SharedLicensing.Input licenseInput = new SharedLicensing.Input(
                   mail: dataEntry.Email,                    // Email address
                   finger: fingerprint,                      // Hardware fingerprint
                   creationDate: DateTime.Now,               // Creation date
                   expirationDate: DateTime.Now,             // Expiration date
                   fullName: dataEntry.FullName,             // Full name
                   fromSupport: false,                       // Not from support
                   legacy: false,                            // Not legacy
                   _toolName: "SpaceFill",                   // Tool name
                   seats: 0                                  // 0 seats for trial license
                );

                // Save the license to the proper location
                Check.SaveLicense(licensePath: PluginUtils.Utilities.GetLicensePath("SpaceFill"), input: licenseInput);

                // Show success message
                MessageBox.Show("Successfully registered for your free trial!",
                              "Registration Successful", MessageBoxButton.OK, MessageBoxImage.Information);

                // Clear the form
                NameTextBox.Text = "Full Name";
                // The fields are put back to their placeholder text and grey colour. This matches
                // what TextBox_LostFocus shows for empty fields.
                NameTextBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#8E8E93"));
                CompanyTextBox.Text = "Company (Optional)";
                CompanyTextBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#8E8E93"));
                EmailTextBox.Text = "Email Address";
                EmailTextBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#8E8E93"));

                // Update license status
                isLicenseValid = true;

                // The license saved above is read back here, and the result replaces
                // isLicenseValid and updates the UI.
                CheckLicenseStatus(daysToNotCheck: 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"An error occurred during registration: {ex.Message}",
                              "Registration Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handle upgrade button click
        /// </summary>
        private void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the upgrade page through the shell. A failure to launch is shown in a message
            // box instead of being thrown.
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    FileName = "https://www.vendor.example/upgrade#plan",
                    UseShellExecute = true
                };
                Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not open upgrade page: {ex.Message}",
                              "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Check if license is valid before executing commands
        /// </summary>
        /// <returns>True if license is valid, false otherwise</returns>
        public bool CheckLicenseForCommand()
        {
            // Command code calls this before running. When the license is invalid it brings up the
            // License tab and returns false, so the caller can stop.
            if (!isLicenseValid)
            {
                // Switch to License tab to show license info
                ShowLicenseTab();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Show the License tab
        /// </summary>
        public void ShowLicenseTab()
        {
            Dispatcher.Invoke(() =>
            {
                SwitchToTab("License");
            });
        }

        /// <summary>
        /// Handle TextBox GotFocus to clear placeholder text
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears a field only when it still holds its own placeholder, then switches to black
            // text. Anything the user typed is left as is.
            if (sender is TextBox textBox)
            {
                if (textBox == NameTextBox && textBox.Text == "Full Name")
                {
                    textBox.Text = "";
                    textBox.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                else if (textBox == CompanyTextBox && textBox.Text == "Company (Optional)")
                {
                    textBox.Text = "";
                    textBox.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                else if (textBox == EmailTextBox && textBox.Text == "Email Address")
                {
                    textBox.Text = "";
                    textBox.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                }
            }
        }

        /// <summary>
        /// Handle TextBox LostFocus to restore placeholder text
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Refills an empty or whitespace-only field with its placeholder in grey.
            // SignUpButton_Click then treats that placeholder as empty.
            if (sender is TextBox textBox)
            {
                if (textBox == NameTextBox && string.IsNullOrWhiteSpace(textBox.Text))
                {
                    textBox.Text = "Full Name";
                    textBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#8E8E93"));
                }
                else if (textBox == CompanyTextBox && string.IsNullOrWhiteSpace(textBox.Text))
                {
                    textBox.Text = "Company (Optional)";
                    textBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#8E8E93"));
                }
                else if (textBox == EmailTextBox && string.IsNullOrWhiteSpace(textBox.Text))
                {
                    textBox.Text = "Email Address";
                    textBox.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#8E8E93"));
                }
            }
        }

        #endregion

        #region Layout Picker

        /// <summary>
        /// Stores everything ExecuteAddLayout needs, builds a layout picker for the candidate
        /// groups, and puts it in the Design tab in place of the empty state.
        /// </summary>
        public void ShowLayoutOptions(
            List<List<Candidate>> candidates, Polygon finishTarget,
            List<FamilySymbolData> familySymbols, Document doc, SourceData sourceData,
            bool closeAfterSelection = false)
        {
            currentCandidates = candidates;
            currentFinishTarget = finishTarget;
            currentFamilySymbols = familySymbols;
            currentDocument = doc;
            currentSourceData = sourceData;
            closePaneAfterSelection = closeAfterSelection;

            Dispatcher.Invoke(() =>
            {
                // The picker is created on the UI thread. Its card-click and library-navigation
                // events are routed back to this pane.
                var layoutPickerView = new SpaceFillUI.LayoutPickerView();
                layoutPickerView.SetData(candidates, finishTarget, familySymbols);

                layoutPickerView.LayoutCardClicked += OnLayoutCardClicked;
                layoutPickerView.NavigateToLibraryRequested += OnNavigateToLibraryRequested;

                // Replace empty state with the layout picker
                DesignTabContent.Content = layoutPickerView;
                DesignEmptyState.Visibility = System.Windows.Visibility.Collapsed;

                // Only switch to Design tab when results were found
                bool hasResults = candidates != null && candidates.Any(group => group.Any());
                // The picker is installed even when no group has candidates, but the tab only
                // switches when at least one group is non-empty.
                if (hasResults)
                {
                    SwitchToTab("Design");
                }
            });
        }

        /// <summary>
        /// Lets the picker's empty view send the user to the Library tab.
        /// </summary>
        private void OnNavigateToLibraryRequested()
        {
            Dispatcher.Invoke(() => SwitchToTab("Library"));
        }

        /// <summary>
        /// Maps a clicked card to a candidate and raises the add-layout event. Out-of-range
        /// indices, or calls after the state was reset, are ignored.
        /// </summary>
        private void OnLayoutCardClicked(int groupIndex, int variantIndex)
        {
            if (currentCandidates == null || currentDocument == null)
                return;

            // Empty groups are dropped and the rest sorted by the first candidate's average score,
            // highest first. For example, averages [0.4, empty, 0.9] give order [0.9, 0.4], so
            // groupIndex 0 picks the 0.9 group.
            var groupsDescending = currentCandidates
                .Where(group => group.Any())
                .OrderByDescending(group => group.First().Score.GetAverage())
                .ToList();

            if (groupIndex < 0 || groupIndex >= groupsDescending.Count)
                return;

            var group = groupsDescending[groupIndex];
            if (variantIndex < 0 || variantIndex >= group.Count)
                return;

            selectedCandidate = group[variantIndex];
            // Placing the candidate changes the document, so it runs in ExecuteAddLayout once
            // Revit raises the event.
            addLayoutEvent.Raise();
        }

        /// <summary>
        /// Runs in the API context. It adds the picked candidate to the stored document, returns
        /// the Design tab to its empty state, clears the stored picker state, and may hide the pane
        /// and refocus Revit.
        /// </summary>
        public void ExecuteAddLayout(UIApplication uiApp)
        {
            if (selectedCandidate == null || currentDocument == null || currentSourceData == null)
                return;

            try
            {
                // Uses the document captured in ShowLayoutOptions, not uiApp's active document.
                FillCommand.AddPickedCandidateToDoc(currentDocument, currentSourceData, selectedCandidate);

                // Reset the design tab to empty state
                Dispatcher.Invoke(() =>
                {
                    DesignTabContent.Content = null;
                    DesignEmptyState.Visibility = System.Windows.Visibility.Visible;
                });

                // Clear stored data
                currentCandidates = null;
                // With the state cleared, later card clicks return early until ShowLayoutOptions
                // is called again.
                currentFinishTarget = null;
                currentFamilySymbols = null;
                currentDocument = null;
                currentSourceData = null;
                selectedCandidate = null;

                // The pane is hidden only for this one add, since the flag is reset first.
                if (closePaneAfterSelection)
                {
                    closePaneAfterSelection = false;
                    uiApp.GetDockablePane(DockablePaneIdProvider.PaneId)?.Hide();
                }

                // Re-focus the Revit main window
                IntPtr mainWindowHandle = uiApp.MainWindowHandle;
                // A zero handle means there is no main window to activate, so the foreground call
                // is skipped.
                if (mainWindowHandle != IntPtr.Zero)
                {
                    SetForegroundWindow(mainWindowHandle);
                }

            }
            catch (Exception ex)
            {
                UpdateUI($"Error adding layout: {ex.Message}");
            }
        }

        #endregion
    }
}
