/*
 * A project list and a set of animated room-cluster previews. Project paths are held as view
 * models that the user can add through a file dialog, remove or select, and each change is
 * reported through the ProjectsChanged, ProjectRemoved and NewProjectsAdded events. UpdateClusters
 * turns each RoomCluster into a ClusterViewModel with precomputed interpolation polygons. When a
 * cluster canvas loads, StartInterpolationPreview stores a per-canvas state in _interpStates and
 * hooks CompositionTarget.Rendering, so InterpPreview_Render redraws that canvas every frame. The
 * canvas's Unloaded event unhooks the handler. HideClustersPanel and HideProjectsPanel rearrange
 * the shared grid so one panel fills it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Microsoft.Win32;
using SpaceFill;
using SpaceFill.Search;
using Rhino.Geometry;
using Chonk.Geometry;
using Chonk.DocumentGeometries;
using Chonk.GroupingByMulti;
using System.Windows.Media;
using System.Collections.Generic;
using Chonk;

namespace SpaceFillUI
{
    public partial class ProjectManagerControl : UserControl
    {
        /// <summary>
        /// The project whose IsSelected is true. ProjectItem_Click keeps at most one project
        /// selected, and removing that project resets this to null.
        /// </summary>
        private ProjectViewModel _selectedProject;
        public ObservableCollection<ProjectViewModel> Projects { get; set; }
        public ObservableCollection<ClusterViewModel> Clusters { get; set; }
        public event Action<List<string>> ProjectsChanged;
        public event Action<string> ProjectRemoved;
        public event Action<List<string>> NewProjectsAdded;
        private List<RevitRoomSimplified> _rooms = new();

        // Store geometry data for inline visualization (FamilySymbolData)
        private List<FamilySymbolData> _familySymbols = new();

        // --- Interpolation preview animation state (per-canvas) ---
        private readonly Dictionary<Canvas, InterpPreviewState> _interpStates = new();

        // Reused brushes
        private static SolidColorBrush furnBrush =
            new SolidColorBrush(Color.FromRgb(200, 200, 200));   // transformed furniture
        /// <summary>
        /// Both brushes are frozen in the constructor and shared by every preview frame, so no new
        /// brushes are allocated per frame.
        /// </summary>
        private static SolidColorBrush roomBoundaryBrush =
            new SolidColorBrush(Color.FromRgb(80, 80, 80));      // anchor/room outline

        /// <summary>
        /// Everything one running preview needs between frames: the canvas fit, the fractional
        /// position in the polygon cycle, the timing source, and the Rendering handler kept so it
        /// can be unsubscribed later.
        /// </summary>
        private sealed class InterpPreviewState
        {
            public Canvas Canvas;
            public ClusterViewModel VM;
            public double Scale;
            /// <summary>
            /// Bounds over all interpolation polygons and none of the furniture. Scale and Offset
            /// are derived from these bounds alone, so the view stays still while furniture moves.
            /// </summary>
            public (double minX, double minY, double maxX, double maxY) OffsetSource; // room-only bounds
            public (double offsetX, double offsetY) Offset;

            public int N;                 // polygons.Count
            public bool Smooth;           // per-frame lerp
            public double SecondsPerLoop;
            /// <summary>
            /// Canvas size at the last fit. InterpPreview_Render compares against these values to
            /// detect a resize.
            /// </summary>
            public double LastWidth, LastHeight;

            /// <summary>
            /// Grows without limit as time passes. Each frame reduces it modulo N, so the value
            /// itself never has to be reset.
            /// </summary>
            public double IndexFloat;     // wraps into [0, N)
            public readonly Stopwatch Sw = new Stopwatch();
            /// <summary>
            /// The exact delegate added to CompositionTarget.Rendering. It is kept because only the
            /// same instance can be removed again.
            /// </summary>
            public EventHandler Handler;

            /// <summary>
            /// Maps "SymbolName::::TypeName" to a symbol. This matches the key format of the
            /// cluster content dictionaries.
            /// </summary>
            public Dictionary<string, FamilySymbolData> SymbolByKey = new();
        }

        // Tolerant size compare (avoid float jitter)
        private static class DoubleUtil
        {
            /// <summary>
            /// Relative tolerance of 1e-6, but never below an absolute 1e-6. For example, 800 and
            /// 800.0005 give a tolerance of 0.0008, so they count as equal and no refit happens.
            /// </summary>
            public static bool AreClose(double a, double b)
                => Math.Abs(a - b) <= 1e-6 * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        public ProjectManagerControl()
        {
            InitializeComponent();

            Projects = new ObservableCollection<ProjectViewModel>();
            Clusters = new ObservableCollection<ClusterViewModel>();

            // The lists bind directly to the observable collections, so Clear, Add and Remove
            // update the UI with no extra notification.
            ProjectsList.ItemsSource  = Projects;
            ClustersList.ItemsSource  = Clusters;

            // A frozen brush is read-only and can be shared across every draw and canvas. These
            // are static fields, so every instance of the control uses the same two brushes.
            furnBrush.Freeze();
            roomBoundaryBrush.Freeze();
        }

        /// <summary>
        /// The projects panel takes over both grid columns and loses its border, padding, title and
        /// height cap, so it blends into a host layout.
        /// </summary>
        public void HideClustersPanel()
        {
            ClustersPanelBorder.Visibility = Visibility.Collapsed;

            Grid.SetColumn(ProjectsPanelBorder, 0);
            Grid.SetColumnSpan(ProjectsPanelBorder, 2);

            ProjectsPanelBorder.Margin = new Thickness(0);

            ProjectsPanelBorder.Background = Brushes.Transparent;
            ProjectsPanelBorder.CornerRadius = new CornerRadius(0);
            ProjectsPanelBorder.Padding = new Thickness(0);

            RootGrid.Margin = new Thickness(0);

            ProjectsSectionBorder.Background = Brushes.Transparent;
            ProjectsSectionBorder.BorderThickness = new Thickness(0);
            ProjectsSectionBorder.Padding = new Thickness(0);
            ProjectsSectionBorder.Margin = new Thickness(0, 20, 0, 0);

            ProjectsSectionTitle.Visibility = Visibility.Collapsed;

            // Removing the cap lets the list grow with its content instead of scrolling inside a
            // fixed height.
            ProjectsScrollViewer.MaxHeight = double.PositiveInfinity;

            Background = Brushes.Transparent;
        }

        public void SetProjectsTitle(string title)
        {
            ProjectsHeaderText.Text = title;
            ProjectsHeaderText.FontSize = 24;
            ProjectsHeaderText.FontWeight = FontWeights.Bold;
            ProjectsHeaderText.Margin = new Thickness(0, 0, 0, 4);

            ProjectsSubtitleText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The mirror of HideClustersPanel: the clusters panel spans both columns and the root grid
        /// gets a 24-unit margin.
        /// </summary>
        public void HideProjectsPanel()
        {
            ProjectsPanelBorder.Visibility = Visibility.Collapsed;

            Grid.SetColumn(ClustersPanelBorder, 0);
            Grid.SetColumnSpan(ClustersPanelBorder, 2);
            ClustersPanelBorder.Margin = new Thickness(0);

            RootGrid.Margin = new Thickness(24);

            ClustersHeaderText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Replaces the list without raising any event, unlike the button handlers.
        /// </summary>
        public void SetProjects(List<string> projectPaths)
        {
            Projects.Clear();
            foreach (var path in projectPaths)
            {
                Projects.Add(new ProjectViewModel { FilePath = path });
            }
        }

        /// <summary>
        /// Rooms and symbols are stored for later drawing. Clusters are rebuilt from scratch, so
        /// earlier view models are dropped.
        /// </summary>
        public void UpdateClusters(
            List<RevitRoomSimplified> rooms,
            List<RoomCluster> roomClusters,
            List<FamilySymbolData> familySymbols)
        {
            _rooms = rooms;
            _familySymbols = familySymbols;

            Clusters.Clear();

            // Process each cluster
            for (int i = 0; i < roomClusters.Count; i++)
            {
                // The display name is 1-based: index 0 becomes "Cluster 1".
                var cluster = roomClusters[i];
                
                // Number of design variations
                var variationCount = cluster.Statistics.GlobalSegmentSizes[0].Length;
                
                // Total occurrences
                var totalOccurrence = cluster.Statistics.Occurence.Sum();
                
                // Collect unique furniture types
                var furnitureTypes = new HashSet<string>();
                // Null entries in Content are skipped. The keys of every non-null dictionary are
                // merged into one set, so a furniture type that repeats across anchors is listed
                // once.
                foreach (var transformDict in cluster.Content)
                {
                    if (transformDict != null)
                    {
                        foreach (var furnitureName in transformDict.Keys)
                        {
                            furnitureTypes.Add(furnitureName);
                        }
                    }
                }
                
                // Format furniture types for display
                var furnitureTypesText = string.Join(", ", furnitureTypes.Take(2));
                // Only two names are shown. With three types A, B and C the text reads "A, B...",
                // where A and B are the first two in the set's enumeration order.
                if (furnitureTypes.Count > 2)
                {
                    furnitureTypesText += "...";
                }
                
                // The interpolation polygons are computed once here, and every preview frame
                // reuses the same list.
                var vm = new ClusterViewModel
                {
                    ClusterName = $"Cluster {i + 1}",
                    VariationCount = variationCount,
                    TotalOccurrence = totalOccurrence,
                    FurnitureTypes = furnitureTypesText,
                    Cluster = cluster,
                    // Generate interpolation polygons once
                    InterpolationPolygons = cluster.Statistics.GetInterpolationPolygons(npoints: 60)
                };
                Clusters.Add(vm);
            }
        }

        private void ClusterVisualizationCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            var canvas = sender as Canvas;
            var viewModel = canvas?.DataContext as ClusterViewModel;
            if (canvas == null)
                return;
            // The loop length is set so the animation runs at 30 polygons per second. For example,
            // 60 polygons give a two-second loop.
            var secondsPerLoop = viewModel.InterpolationPolygons.Count / 30.0;
            StartInterpolationPreview(canvas, viewModel, smooth: true, secondsPerLoop: secondsPerLoop);
        }


        /// <summary>
        /// Fits the view to the first (anchor) polygon. It draws each content symbol placed at its
        /// anchor in grey, then the anchor outline in dark grey, then every interpolation polygon
        /// in blue.
        /// </summary>
        private void RenderCluster(Canvas canvas, ClusterViewModel viewModel)
        {
            canvas.Children.Clear();

            var polygons = viewModel.InterpolationPolygons;
            var anchorPolygon = polygons.First();

            // Calculate bounds using rhinocommon
            var bounds = CalculateBounds(polygons);
            var scale = RoomVisualizationHelper.CalculateScale(
                (bounds.Min.X, bounds.Min.Y, bounds.Max.X, bounds.Max.Y),
                canvas.ActualWidth, canvas.ActualHeight);
            var offset = RoomVisualizationHelper.CalculateOffset(
                (bounds.Min.X, bounds.Min.Y, bounds.Max.X, bounds.Max.Y),
                canvas.ActualWidth, canvas.ActualHeight, scale);

            var (anchorMinX, anchorMinY, anchorMaxX, anchorMaxY) =
                CalculateBounds(anchorPolygon);
            var anchorScale = RoomVisualizationHelper.CalculateScale(
                (anchorMinX, anchorMinY, anchorMaxX, anchorMaxY),
                canvas.ActualWidth, canvas.ActualHeight);
            var anchorOffset = RoomVisualizationHelper.CalculateOffset(
                (anchorMinX, anchorMinY, anchorMaxX, anchorMaxY),
                canvas.ActualWidth, canvas.ActualHeight, anchorScale);

            var cluster = viewModel.Cluster;
            var anchors = anchorPolygon.CreateAnchorPoints();

            for (int i = 0; i < cluster.Content.Length; i++)
            {
                var transformDict = cluster.Content[i];
                if (transformDict == null)
                    continue;

                foreach (var contentName in transformDict.Keys)
                {
                    foreach (var transformKey in transformDict[contentName])
                    {
                        // Content index i pairs with anchor i of the anchor polygon, so Content
                        // and the anchor list are walked in step.
                        var anchorMatchMat = GetTransformToAnchorPoint(anchors[i]);
                        var fromAnchorToContentMat = transformKey.GetTransformFromAnchorToContentLocal();

                        // Rhino transform product: the anchor-to-content transform is applied
                        // first, then the result is moved onto the anchor.
                        var mat = anchorMatchMat * fromAnchorToContentMat;

                        // A linear search per transform. The preview path uses the prebuilt
                        // SymbolByKey dictionary instead.
                        var symbol = _familySymbols.FirstOrDefault(f =>
                            f.SymbolName + "::::" + f.TypeName == contentName);

                        if (symbol != null && symbol.Drawing != null && symbol.Drawing.Any())
                        {
                            foreach (var poly in symbol.Drawing)
                            {
                                var polyCopy = RoomVisualizationHelper.TransformPolygon(poly, mat);
                                RoomVisualizationHelper.DrawPolygon(
                                    canvas,
                                    polyCopy,
                                    anchorScale,
                                    anchorOffset,
                                    new SolidColorBrush(Color.FromRgb(200, 200, 200)),
                                    1);
                            }
                        }
                    }
                }
            }
            // The outline is drawn after the furniture, so it sits on top of it.
            RoomVisualizationHelper.DrawPolygon(canvas, anchorPolygon, anchorScale, anchorOffset,
                    new SolidColorBrush(Color.FromRgb(80, 80, 80)), 2);

            var boundingBoxMin = anchorPolygon.GetBoundingBox().Min;
            var translatemat = Rhino.Geometry.Transform.Translation(new Vector3d(boundingBoxMin.X, boundingBoxMin.Y, 0));
            foreach (var poly in polygons)
            {
                poly.Transform(translatemat);
                RoomVisualizationHelper.DrawPolygon(
                canvas,
                poly,
                anchorScale,
                anchorOffset,
                new SolidColorBrush(Color.FromRgb(0, 122, 255)),
                1.5);

            }
        }

        /// <summary>
        /// Bounds over the points of every polygon together. This gives one fit that holds the
        /// whole interpolation cycle.
        /// </summary>
        private Rhino.Geometry.BoundingBox CalculateBounds(IEnumerable<Polygon> polygons)
        {
            var allPoints = polygons.SelectMany(p => p.Points);
            return new Rhino.Geometry.BoundingBox(allPoints);
        }

         /// <summary>
         /// Builds a reference frame of four points (the origin and a unit step along X, Y and Z).
         /// It matches that frame isometrically to the anchor and returns the transform that
         /// carries the frame onto the anchor. This is how local furniture placements get
         /// positioned at each anchor.
         /// </summary>
         private static Rhino.Geometry.Transform GetTransformToAnchorPoint(DocumentGeometryCurve anchorPoint)
        {
            var dummyAnchorPoint = new DocumentGeometryCurve(new[] { new Point3d(0, 0, 0), new Point3d(1.0, 0, 0), new Point3d(0, 1.0, 0), new Point3d(0, 0, 1) }, Guid.NewGuid(), [], false);
            var matchResult = dummyAnchorPoint.EqualsIsometrically(anchorPoint);

            return TransformCreation.CreateSingleTransform(dummyAnchorPoint, anchorPoint, matchResult);
        }
  

        /// <summary>
        /// Per-polygon bounds as a tuple. LINQ Min and Max throw InvalidOperationException if the
        /// polygon has no points.
        /// </summary>
        private (double minX, double minY, double maxX, double maxY) CalculateBounds(Polygon polygon)
        {
            var points = new List<Point3d>(polygon.Points);

            double minX = points.Min(p => p.X);
            double minY = points.Min(p => p.Y);
            double maxX = points.Max(p => p.X);
            double maxY = points.Max(p => p.Y);

            return (minX, minY, maxX, maxY);
        }

        /// <summary>
        /// A snapshot copy, so callers and event handlers can't change the bound collection through
        /// it.
        /// </summary>
        public List<string> GetProjects()
        {
            return Projects.Select(p => p.FilePath).ToList();
        }

 

        private void AddProjectButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Revit Files (*.rvt)|*.rvt|All Files (*.*)|*.*",
                Title = "Select a Revit Project",
                Multiselect = true
            };

            // ShowDialog returns a nullable bool, so only an explicit true (the user confirmed)
            // goes on.
            if (dialog.ShowDialog() == true)
            {
                var newProjectPaths = new List<string>();

                foreach (string fileName in dialog.FileNames)
                {
                    // Case-insensitive duplicate check against the live collection. Files already
                    // listed are ignored, and so are repeats within the same selection, because
                    // each accepted file is added before the next one is checked.
                    if (!Projects.Any(p => p.FilePath.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                    {
                        Projects.Add(new ProjectViewModel { FilePath = fileName });
                        newProjectPaths.Add(fileName);
                    }
                }

                // NewProjectsAdded fires only when something was actually added. ProjectsChanged
                // fires after every confirmed dialog, even one that added nothing.
                if (newProjectPaths.Any())
                {
                    NewProjectsAdded?.Invoke(newProjectPaths);
                }

                ProjectsChanged?.Invoke(GetProjects());
            }
        }

        private void RemoveProjectButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row's view model, which is how the clicked item is
            // identified.
            if (sender is Button btn && btn.Tag is ProjectViewModel project)
            {
                var removedPath = project.FilePath;
                Projects.Remove(project);
                // Clears the selection reference so it can't point at a project that is no longer
                // listed.
                if (_selectedProject == project) _selectedProject = null;

                // ProjectRemoved is raised before ProjectsChanged, so listeners see the single
                // removal first and then the full list.
                ProjectRemoved?.Invoke(removedPath);
                ProjectsChanged?.Invoke(GetProjects());
            }
        }

        private void ProjectItem_Click(object sender, MouseButtonEventArgs e)
        {
            // Deselects the previous item before selecting the new one, which keeps the selection
            // single.
            if (sender is Border border && border.Tag is ProjectViewModel project)
            {
                if (_selectedProject != null)
                    _selectedProject.IsSelected = false;

                _selectedProject = project;
                _selectedProject.IsSelected = true;
            }
        }

        // ----- Animation control -----
        private void StartInterpolationPreview(Canvas canvas, ClusterViewModel vm, bool smooth, double secondsPerLoop)
        {
            // With no polygons there is nothing to cycle through, so no handler is hooked.
            if (vm.InterpolationPolygons == null || vm.InterpolationPolygons.Count < 1)
                return;

            // Reset if already running
            StopInterpolationPreview(canvas);

            // A floor of 0.1 seconds on SecondsPerLoop keeps the later division N / SecondsPerLoop
            // away from zero or a negative value.
            var state = new InterpPreviewState
            {
                Canvas = canvas,
                VM = vm,
                N = vm.InterpolationPolygons.Count,
                Smooth = smooth,
                SecondsPerLoop = Math.Max(0.1, secondsPerLoop),
                LastWidth = canvas.ActualWidth,
                LastHeight = canvas.ActualHeight
            };

            // Lock geometry to ROOM ONLY so furniture can't change scale/offset
            var bounds = CalculateBounds(vm.InterpolationPolygons);
            // The fit is taken from the current canvas size. A canvas measured at zero size here
            // is refitted on the first frame after it gets a real size.
            state.OffsetSource = (bounds.Min.X, bounds.Min.Y, bounds.Max.X, bounds.Max.Y);
            state.Scale  = RoomVisualizationHelper.CalculateScale(state.OffsetSource, canvas.ActualWidth, canvas.ActualHeight);
            state.Offset = RoomVisualizationHelper.CalculateOffset(state.OffsetSource, canvas.ActualWidth, canvas.ActualHeight, state.Scale);

            state.IndexFloat = 0.0;
            // The stopwatch starts now, so the first frame's elapsed time is measured from setup.
            state.Sw.Restart();

            // Build quick lookup: "Symbol::::Type" -> FamilySymbolData
            state.SymbolByKey = _familySymbols
                .GroupBy(f => f.SymbolName + "::::" + f.TypeName)
                .ToDictionary(g => g.Key, g => g.First());

            // The lambda captures this state object, so each canvas's frames read and update only
            // their own state.
            state.Handler = (_, __) => InterpPreview_Render(state);
            CompositionTarget.Rendering += state.Handler;

            // StopInterpolationPreview runs first and removes this subscription, so repeated
            // starts never stack Unloaded handlers.
            canvas.Unloaded += Canvas_Unloaded_StopInterpPreview;
            _interpStates[canvas] = state;
        }

        /// <summary>
        /// Does nothing for a canvas with no running preview, so calling it before a start is
        /// harmless.
        /// </summary>
        private void StopInterpolationPreview(Canvas canvas)
        {
            if (_interpStates.TryGetValue(canvas, out var st))
            {
                if (st.Handler != null)
                    CompositionTarget.Rendering -= st.Handler;

                st.Canvas.Unloaded -= Canvas_Unloaded_StopInterpPreview;
                _interpStates.Remove(canvas);
            }
        }

        private void Canvas_Unloaded_StopInterpPreview(object sender, RoutedEventArgs e)
        {
            if (sender is Canvas c)
                StopInterpolationPreview(c);
        }

        // ----- One frame tick -----
        private void InterpPreview_Render(InterpPreviewState st)
        {
            // Re-fit ONLY if canvas actually resized (no room-based changes at runtime)
            if (!DoubleUtil.AreClose(st.Canvas.ActualWidth, st.LastWidth) ||
                !DoubleUtil.AreClose(st.Canvas.ActualHeight, st.LastHeight))
            {
                // Refits only on an actual size change. The bounds source is fixed, so the room
                // geometry never changes the fit at runtime.
                st.LastWidth = st.Canvas.ActualWidth;
                st.LastHeight = st.Canvas.ActualHeight;
                st.Scale  = RoomVisualizationHelper.CalculateScale(st.OffsetSource, st.Canvas.ActualWidth, st.Canvas.ActualHeight);
                st.Offset = RoomVisualizationHelper.CalculateOffset(st.OffsetSource, st.Canvas.ActualWidth, st.Canvas.ActualHeight, st.Scale);
            }

            // Each frame measures the time since the previous frame and restarts the clock. This
            // keeps speed independent of frame rate.
            var dt = st.Sw.Elapsed.TotalSeconds;
            st.Sw.Restart();
            // A zero interval would not move the index, so the frame is skipped without redrawing.
            if (dt <= 0) return;

            // Cycle: N polygons -> secondsPerLoop
            double polygonsPerSecond = st.N / st.SecondsPerLoop;
            // For example, with N = 60 and a two-second loop (30 polygons per second), a
            // 0.016-second frame advances the index by 0.48.
            st.IndexFloat += dt * polygonsPerSecond;

            // Wrap modulo N and compute neighbors for per-frame lerp
            double wrapped = st.IndexFloat % st.N; if (wrapped < 0) wrapped += st.N;
            // The index wraps to the start: a wrapped value of 59.7 with N = 60 gives i0 = 59, i1
            // = 0 and u = 0.7. The last polygon blends into the first, so the loop is seamless.
            int i0 = (int)Math.Floor(wrapped);
            int i1 = (i0 + 1) % st.N;
            double u = wrapped - Math.Floor(wrapped);

            var polys = st.VM.InterpolationPolygons;

            // Choose displayed polygon (smooth or discrete)
            Polygon toDraw = st.Smooth
                ? LerpPolygon(polys[i0], polys[i1], u)
                : polys[i0];

            // Clear canvas
            st.Canvas.Children.Clear();

            // ----- Draw the furniture transformed from packing matrices -----
            if (st.VM.Cluster != null)
            {
                // Anchors are rebuilt from the blended polygon every frame, so the furniture
                // follows the changing room shape.
                var anchors = toDraw.CreateAnchorPoints();   // same anchors used in RenderCluster

                var cluster = st.VM.Cluster;
                // Bounded by both Content and the anchor count, so a polygon with fewer anchors
                // never indexes past the end.
                for (int k = 0; k < cluster.Content.Length && k < anchors.Count; k++)
                {
                    var transformDict = cluster.Content[k];
                    if (transformDict == null) continue;

                    var anchorToWorldish = GetTransformToAnchorPoint(anchors[k]);

                    foreach (var kvp in transformDict)
                    {
                        string familyTypeKey = kvp.Key;             // same format you use elsewhere
                        var transformKeys = kvp.Value;              // 1..n outcomes for this family

                        // Content with no matching symbol, or a symbol with no drawing, is skipped
                        // without drawing anything.
                        if (!st.SymbolByKey.TryGetValue(familyTypeKey, out var sym)) continue;
                        if (sym.Drawing == null || sym.Drawing.Count == 0) continue;

                        foreach (var tk in transformKeys)
                        {
                            var anchorToContent = tk.GetTransformFromAnchorToContentLocal();
                            // Same composition as in RenderCluster: the local content placement is
                            // applied first, then the anchor transform.
                            var fullMat        = anchorToWorldish * anchorToContent;

                            foreach (var poly in sym.Drawing)
                            {
                                var polyT = RoomVisualizationHelper.TransformPolygon(poly, fullMat);

                                // IMPORTANT: Always pass the ROOM-LOCKED scale+offset
                                RoomVisualizationHelper.DrawPolygon(
                                    st.Canvas,
                                    polyT,
                                    st.Scale,
                                    st.Offset,
                                    furnBrush,
                                    1);
                            }
                        }
                    }
                }
            }

            // Draw the current room outline on top
            RoomVisualizationHelper.DrawPolygon(st.Canvas, toDraw, st.Scale, st.Offset, roomBoundaryBrush, 2);
        }

        // Componentwise lerp of two polygons with matching vertex count
        private static Polygon LerpPolygon(Polygon a, Polygon b, double t)
        {
            // The vertex count comes from a alone. Point i of a is paired with point i of b, so
            // the two polygons are expected to share vertex order and count.
            var A = a.Points;
            var B = b.Points;
            int n = A.Count;
            var outPts = new List<Point3d>(n);

            // clamp t to [0,1] to avoid tiny numeric overshoot
            double tc = Math.Clamp(t, 0.0, 1.0);

            // Each coordinate moves the fraction tc from A toward B. For example, X values 0 and 4
            // with tc = 0.25 give 1.
            for (int i = 0; i < n; i++)
            {
                var pA = A[i];
                var pB = B[i];
                outPts.Add(new Point3d(
                    pA.X + (pB.X - pA.X) * tc,
                    pA.Y + (pB.Y - pA.Y) * tc,
                    pA.Z + (pB.Z - pA.Z) * tc));
            }
            return new Polygon(outPts);
        }
    }
}
