/*
 * Shows fitted layout candidates as grouped, animated preview cards and reports card clicks back
 * as group and variant indexes. SetData turns lists of candidates into LayoutGroupViewModel items
 * in LayoutGroups, which LayoutOptionsItems displays. Each group has a main option and its
 * variants, and a trailing card asks for more layouts. When each card's canvas loads, RenderLayout
 * draws the candidate's placed family drawings and the finish polygon, scaled to fit together.
 * SetData has to run before canvases render, since both _familySymbols and the view models' symbol
 * lists come from it.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using Chonk.Geometry;
using Rhino;
using Rhino.Geometry;
using SpaceFill;
using SpaceFill.Fill;
using Point3d = Rhino.Geometry.Point3d;

namespace SpaceFillUI;

public partial class LayoutPickerControl : UserControl
{
    // ViewModel
    public ObservableCollection<LayoutGroupViewModel> LayoutGroups { get; set; } = null!;
    /// <summary>
    /// Set by SetData; CalculateBounds reads it, so bounds fall back to all zeros until data has
    /// been set.
    /// </summary>
    private List<FamilySymbolData> _familySymbols = null!;

    // Event that fires when a layout card is clicked
    // Parameters: GroupIndex, VariantIndex
    public event Action<int, int> LayoutCardClicked;
    /// <summary>
    /// Raised by the button on the trailing add-more card; it carries no data.
    /// </summary>
    public event Action NavigateToLibraryRequested;

    public LayoutPickerControl()
    {
        InitializeComponent();
        LayoutGroups = new ObservableCollection<LayoutGroupViewModel>();
        // Binding the collection once here means SetData only has to clear and refill it for the
        // view to follow.
        LayoutOptionsItems.ItemsSource = LayoutGroups;
    }

    /// <summary>
    /// Sets the data for the layout picker
    /// </summary>
    /// <param name="candidates">List of candidate groups</param>
    /// <param name="finishTarget">The polygon the candidates were fit into</param>
    /// <param name="familySymbols">The family symbols for rendering</param>
    public void SetData(
        List<List<Candidate>> candidates,
        Polygon finishTarget,
        List<FamilySymbolData> familySymbols)
    {
        _familySymbols = familySymbols;

        // Clear existing data
        LayoutGroups.Clear();

        // Create grouped view models - one group per candidate list
        var sortedGroups = candidates
            .Where(group => group.Any())
            .OrderByDescending(group => group.First().Score.GetAverage())
            .ToList();

        // Groups with no candidates are dropped and the rest sorted by their first candidate's
        // average score, highest first, so groupIndex counts positions in this sorted order, not
        // in the caller's candidates list; with first-candidate averages 0.4 then 0.9, the 0.9
        // group becomes "Layout 1" with GroupIndex 0.
        int groupIndex = 0;
        foreach (var candidateGroup in sortedGroups)
        {
            // Create main option (first candidate in the group)
            var mainOption = new LayoutOptionViewModel
            {
                Name = $"Layout {groupIndex + 1}",
                Score = candidateGroup[0].Score.GetAverage(),
                Candidate = candidateGroup[0],
                FinishTarget = finishTarget,
                FamilySymbols = familySymbols,
                GroupIndex = groupIndex,
                VariantIndex = 0
            };

            // Create variants (remaining candidates in the group)
            var variants = new ObservableCollection<LayoutOptionViewModel>();
            // Variants start at 1 because candidate 0 is the main option; VariantIndex keeps the
            // candidate's position in its group, so the first variant is named "Variant 2" and
            // reports VariantIndex 1.
            for (int i = 1; i < candidateGroup.Count; i++)
            {
                var variant = new LayoutOptionViewModel
                {
                    Name = $"Variant {i + 1}",
                    Score = candidateGroup[i].Score.GetAverage(),
                    Candidate = candidateGroup[i],
                    FinishTarget = finishTarget,
                    FamilySymbols = familySymbols,
                    GroupIndex = groupIndex,
                    VariantIndex = i
                };
                variants.Add(variant);
            }

            // Create group view model
            var group = new LayoutGroupViewModel
            {
                MainOption = mainOption,
                Variants = variants,
                GroupIndex = groupIndex
            };

            LayoutGroups.Add(group);
            groupIndex++;
        }

        // Add "Get More" card at the end (always clickable)
        if (sortedGroups.Count > 0)
        {
            // The add-more card is only added when at least one real group exists; it reuses the
            // top candidate as its Candidate, and GroupIndex and VariantIndex of -1 set it apart
            // from real layouts.
            var moreGroup = new LayoutGroupViewModel
            {
                MainOption = new LayoutOptionViewModel
                {
                    Name = "",
                    Score = 0,
                    Candidate = sortedGroups[0][0],
                    FinishTarget = finishTarget,
                    FamilySymbols = familySymbols,
                    GroupIndex = -1,
                    VariantIndex = -1,
                    IsAddMoreCard = true
                },
                Variants = new ObservableCollection<LayoutOptionViewModel>(),
                GroupIndex = -1
            };

            LayoutGroups.Add(moreGroup);
        }
    }

    private void ItemContainer_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is not System.Windows.FrameworkElement container)
            return;

        var group = container.DataContext as LayoutGroupViewModel;
        if (group is null)
            return;

        // find the item's index based on the group's data context
        var index = LayoutGroups.IndexOf(group);
        // Containers whose group is no longer in LayoutGroups, such as after a later SetData
        // cleared it, are left untouched.
        if (index < 0)
            return;

        // start with no stagger for single items
        if (LayoutGroups.Count == 1)
        {
            // A lone group skips the animation and is shown at full opacity at once; the add-more
            // card counts too, so one real layout gives a count of two and still animates.
            container.Opacity = 1.0;
            return;
        }

        // animate in with delay for better visual "bloom" only for multiple items
        var delay = TimeSpan.FromMilliseconds(index * 50); // 50ms delay per option

        // fade in animation
        var fadeIn = new System.Windows.Media.Animation.DoubleAnimation
        {
            From = 0,
            To = 1.0,
            Duration = TimeSpan.FromSeconds(0.4),
            BeginTime = delay,
            EasingFunction = new System.Windows.Media.Animation.CubicEase
            {
                EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut
            }
        };

        // slide up animation
        var slideUp = new System.Windows.Media.Animation.DoubleAnimation
        {
            From = 20,
            To = 0,
            Duration = TimeSpan.FromSeconds(0.4),
            BeginTime = delay,
            EasingFunction = new System.Windows.Media.Animation.CubicEase
            {
                EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut
            }
        };

        // apply animations
        var transform = new System.Windows.Media.TranslateTransform();
        // Each card fades in from transparent and slides up from 20 units below over 0.4 s,
        // starting index × 50 ms late, so the fourth card (index 3) begins after 150 ms.
        container.RenderTransform = transform;
        container.BeginAnimation(System.Windows.UIElement.OpacityProperty, fadeIn);
        transform.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, slideUp);
    }

    private void LayoutCard_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Only clicks on a Border whose data is a LayoutOptionViewModel count; the indexes follow
        // the sorted order from SetData, with -1, -1 for the add-more card.
        if (sender is Border border && border.DataContext is LayoutOptionViewModel option)
        {
            LayoutCardClicked?.Invoke(option.GroupIndex, option.VariantIndex);
            // Marking the mouse event handled stops it from routing on to parent elements once the
            // card has reported its click.
            e.Handled = true;
        }
    }

    private void AddMoreButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        NavigateToLibraryRequested?.Invoke();
    }

    private void VisualizationCanvas_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is not Canvas canvas)
            return;

        var viewModel = canvas.DataContext as LayoutOptionViewModel;
        if (viewModel == null)
            return;

        RenderLayout(canvas, viewModel);
    }

    private void RenderLayout(Canvas canvas, LayoutOptionViewModel viewModel)
    {
        // Clearing first keeps a repeated Loaded call from drawing the layout twice on the same
        // canvas.
        canvas.Children.Clear();

        var finishPolygon = viewModel.FinishTarget;
        // Without finish points nothing is drawn and the canvas stays empty; this check also means
        // CalculateBounds always gets at least one point.
        if (finishPolygon?.Points == null || !finishPolygon.Points.Any())
            return;

        // Bounds cover both the finish polygon and every transformed family drawing, so the scale
        // also fits content that sticks out past the room outline.
        var bounds = CalculateBounds(finishPolygon, viewModel.Candidate);
        // Variant cards get a margin of 5, main cards 20; scale and offset both come from the
        // canvas's current ActualWidth and ActualHeight.
        var margin = viewModel.VariantIndex > 0 ? 5.0 : 20.0;
        var scale = RoomVisualizationHelper.CalculateScale(
            bounds,
            canvas.ActualWidth,
            canvas.ActualHeight,
            margin);
        var offset = RoomVisualizationHelper.CalculateOffset(
            bounds,
            canvas.ActualWidth,
            canvas.ActualHeight,
            scale);

        // Draw background elements (all of them)
        var backgroundFillBrush = new SolidColorBrush(Color.FromRgb(200, 200, 200));
        // A frozen brush can no longer be changed, and this one instance is shared by every
        // content polygon drawn below.
        backgroundFillBrush.Freeze();

        // ToDictionary throws if two symbols share a FullName; content elements whose Name has no
        // match are skipped and not drawn.
        var familyLookup = viewModel.FamilySymbols
            .ToDictionary(f => f.FullName);

        foreach (var contentElement in viewModel.Candidate.ContentElements)
        {
            if (familyLookup.TryGetValue(contentElement.Name, out var familySymbol))
            {
                foreach (var polygon in familySymbol.Drawing)
                {
                    var transformedPolygon = RoomVisualizationHelper.TransformPolygon(
                        polygon,
                        contentElement.Transform);

                    // Content is drawn before the finish outline, so the outline added afterwards
                    // lies above it.
                    RoomVisualizationHelper.DrawPolygon(
                        canvas,
                        transformedPolygon,
                        scale,
                        offset,
                        backgroundFillBrush,
                        1);
                }
            }
        }

        // Draw finish target outline (last to be on top)
        var finishBrush = new SolidColorBrush(
            viewModel.VariantIndex > 0
                ? Color.FromRgb(140, 140, 140)
                : Color.FromRgb(90, 90, 90));
        // Main cards get a darker outline grey than variant cards.
        finishBrush.Freeze();

        RoomVisualizationHelper.DrawPolygon(
            canvas,
            finishPolygon,
            scale,
            offset,
            finishBrush,
            2);
    }


    private (double minX, double minY, double maxX, double maxY) CalculateBounds(
        Polygon finishPolygon,
        Candidate candidate)
    {
        var allPoints = new List<Point3d>(finishPolygon.Points);

        // Without symbol data the bounds are all zeros, even though the finish points were already
        // gathered.
        if (_familySymbols == null)
            return (0, 0, 0, 0);

        // Uses the same name lookup and transform as RenderLayout, so the bounds match what is
        // drawn.
        var familyLookup = _familySymbols.ToDictionary(f => f.FullName);

        foreach (var contentElement in candidate.ContentElements)
        {
            if (familyLookup.TryGetValue(contentElement.Name, out var familySymbol))
            {
                foreach (var polygon in familySymbol.Drawing)
                {
                    var transformed = RoomVisualizationHelper.TransformPolygon(
                        polygon,
                        contentElement.Transform);
                    allPoints.AddRange(transformed.Points);
                }
            }
        }

        // Only X and Y are used; a finish polygon spanning x 0 to 10 plus a transformed drawing
        // point at x 12 gives minX 0 and maxX 12.
        var minX = allPoints.Min(p => p.X);
        var minY = allPoints.Min(p => p.Y);
        var maxX = allPoints.Max(p => p.X);
        var maxY = allPoints.Max(p => p.Y);

        return (minX, minY, maxX, maxY);
    }
}

/// <summary>
/// ViewModel for a group of layout options (main + variants)
/// </summary>
public class LayoutGroupViewModel
{
    public required LayoutOptionViewModel MainOption { get; set; }
    public required ObservableCollection<LayoutOptionViewModel> Variants { get; set; }
    /// <summary>
    /// -1 marks the trailing add-more group; otherwise this is the group's position in the sorted
    /// list, matching its options' GroupIndex.
    /// </summary>
    public int GroupIndex { get; set; }
}
