/*
 * Runs the add-in's own room scan, project library, fill, placement, floor comparison, settings,
 * licence and auto-suggest code against in-memory Revit documents. The static helpers at the top
 * assemble those documents: rectangles become closed boundary loops, boxes become six-face solids,
 * and family types, placed instances and spaces with rooms are added to the document. Each test
 * builds its own document, calls one entry point and checks the outcome. SettingsManager keeps its
 * settings in static state, so tests either overwrite them with UpdateSettings or clear the cached
 * copy through reflection before reading.
 */
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Chonk.Diff;
using Chonk.DocumentGeometries;
using ConverterRevit;
using global::SpaceFill;
using global::SpaceFill.Fill;
using PluginUtils;
using SpaceFillRevit2026;
using SpaceFillRevit2026.Commands.Compare;
using SpaceFillRevit2026.Commands.Interpolate;
using SpaceFillRevit2026.Commands.Interpolate.Rendering;
using SpaceFillRevit2026.EventManager;
using SpaceFillRevit2026.Settings;
using Xunit;
using AddinUtils = SpaceFillRevit2026.Utils;
using Line = Autodesk.Revit.DB.Line;
using Point3d = Rhino.Geometry.Point3d;
using RhinoTransform = Rhino.Geometry.Transform;
using Vector3d = Rhino.Geometry.Vector3d;

namespace SpaceFill.Tests.Addin;

/// <summary>
/// The add-in's tasks through its own code, on documents built with the Revit stand-in. Each test has
/// its own temporary HOME for the app-data folder (licence, settings, library, saved families):
/// HOME is process-wide, so these run in the collection that keeps such tests apart.
/// </summary>
[Collection("AppDataCollection")]
public class AddinTests : IDisposable
{
    /// <summary>
    /// Field initializers run on every construction, and xUnit constructs the class once per test,
    /// so each test gets a new temporary folder.
    /// </summary>
    readonly string AppData = Directory.CreateTempSubdirectory("spacefill-addin-").FullName;
    /// <summary>
    /// Captured by the field initializer before the constructor body replaces HOME, so Dispose can
    /// restore the earlier value, including null.
    /// </summary>
    readonly string? home = Environment.GetEnvironmentVariable("HOME");
    readonly string? xdgConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public AddinTests()
    {
        Environment.SetEnvironmentVariable("HOME", AppData);
        // With XDG_CONFIG_HOME unset, .NET on Unix resolves ApplicationData to HOME/.config, which
        // the next line creates inside the temporary folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        // The app-data folder (ApplicationData) is found only where it exists; the add-in's own
        // folder in it is made when the add-in starts, as Revit starts it.
        Directory.CreateDirectory(Path.Combine(AppData, ".config"));
        // Runs only after HOME points at the temporary folder, so anything the add-in creates at
        // startup lands there and not in the real profile.
        new App().OnStartup(new UIControlledApplication(new UIApplication(new Autodesk.Revit.ApplicationServices.Application())));
    }

    /// <summary>
    /// Puts back the two variables the constructor changed; the temporary folder itself is left on
    /// disk.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdgConfig);
    }

    #region Documents built with the stand-in

    /// <summary>
    /// Plan points leave z at 0 unless it is given.
    /// </summary>
    static XYZ P(double x, double y, double z = 0) => new(x, y, z);

    /// <summary>
    /// Corners are listed counterclockwise from (x0, y0) when x0 &lt; x1 and y0 &lt; y1; Rect(0, 0,
    /// 4, 3) gives (0,0), (4,0), (4,3), (0,3), all at height z.
    /// </summary>
    static XYZ[] Rect(double x0, double y0, double x1, double y1, double z = 0) =>
        new[] { P(x0, y0, z), P(x1, y0, z), P(x1, y1, z), P(x0, y1, z) };

    /// <summary>
    /// Each point is joined to the next, and the modulo joins the last back to the first, so four
    /// points give four segments with the fourth running p3 to p0.
    /// </summary>
    static IList<IList<BoundarySegment>> Loops(params XYZ[][] loops) =>
        loops.Select(l => (IList<BoundarySegment>)l.Select((p, i) => new BoundarySegment(new Line(p, l[(i + 1) % l.Length]))).ToList()).ToList();

    static Category Cat(BuiltInCategory c) => new(c);

    /// <summary>
    /// Builds six planar faces between z = 0 and h. The bottom ring is reversed so that, like the
    /// top, it runs counterclockwise seen from outside the box. Each side face i uses b[i], b[i+1],
    /// t[i+1] and t[i], with the modulo wrapping the fourth side back to corner 0.
    /// </summary>
    static Solid Box(double x0, double y0, double x1, double y1, double h = 1)
    {
        XYZ[] b = Rect(x0, y0, x1, y1), t = Rect(x0, y0, x1, y1, h);
        return new Solid(new[] { b.Reverse().ToArray(), t }.Concat(Enumerable.Range(0, 4)
            .Select(i => new[] { b[i], b[(i + 1) % 4], t[(i + 1) % 4], t[i] })).Select(f => new PlanarFace(f)));
    }

    /// <summary>
    /// Every family gets the furniture category and a new Family, even when the name repeats. With
    /// no geometry passed the symbol has an empty GeometryElement.
    /// </summary>
    static FamilySymbol AddType(Document doc, string family, string type, params GeometryObject[] geometry)
    {
        var f = doc.Add(new Family { Name = family, Category = Cat(BuiltInCategory.OST_Furniture) });
        var s = doc.Add(new FamilySymbol(f, type) { Category = f.Category, GeometryElement = new GeometryElement(geometry) });
        s.Activate();
        return s;
    }

    /// <summary>
    /// Instances are point-placed furniture on the given level; tests that need another category or
    /// a curve location overwrite these properties on the returned instance.
    /// </summary>
    static FamilyInstance AddItem(Document doc, FamilySymbol type, Level level, XYZ at, params Parameter[] parameters)
    {
        var item = doc.Add(new FamilyInstance(type) { Location = new LocationPoint(at), Category = Cat(BuiltInCategory.OST_Furniture), LevelId = level.Id });
        foreach (var parameter in parameters) item.Parameters.Add(parameter);
        return item;
    }

    /// <summary>A circuit of the level with walls 0.2 thick; a placed room in it when a name is given.</summary>
    static void AddSpace(Document doc, Level level, double x0, double y0, double x1, double y1, string? room = null)
    {
        // The centre loop lies 0.1 outside the finish loop on every side, half of the 0.2 wall; a
        // 0..4 by 0..3 space has a centre loop of -0.1..4.1 by -0.1..3.1. The room's location
        // point sits 0.01 inside the lower-left finish corner.
        double z = level.Elevation;
        var center = Loops(Rect(x0 - 0.1, y0 - 0.1, x1 + 0.1, y1 + 0.1, z));
        var finish = Loops(Rect(x0, y0, x1, y1, z));
        doc.get_PlanTopology(level).Circuits.Add(new PlanCircuit(center, finish));
        if (room != null)
            doc.Add(new Room(room) { CenterBoundary = center, FinishBoundary = finish, Location = new LocationPoint(P(x0 + 0.01, y0 + 0.01, z)), LevelId = level.Id });
    }

    /// <summary>
    /// Lays rooms in a row along x, each 10 past the end of the previous one, with one Oak chair 1
    /// inside its lower-left corner; (4, 3) and (6, 3) give rooms at x 0..4 and 14..20 with chairs
    /// at (1,1) and (15,1). The document is written to disk only when a path is given.
    /// </summary>
    static Document Project(string? path, params (double W, double H)[] rooms)
    {
        var doc = new Document();
        var level = doc.Add(new Level { Name = "L0" });
        var chair = AddType(doc, "Chair", "Oak", Box(-0.25, -0.25, 0.25, 0.25));
        double x = 0;
        foreach (var (w, h) in rooms)
        {
            AddSpace(doc, level, x, 0, x + w, h, "Office");
            AddItem(doc, chair, level, P(x + 1, 1));
            x += w + 10;
        }
        if (path != null) doc.SaveAs(path, new SaveAsOptions { OverwriteExistingFile = true });
        return doc;
    }

    static List<ElementId> Ids(IEnumerable<Element> elements) => elements.Select(e => e.Id).ToList();

    /// <summary>
    /// IsZeroLength applies Revit's own length tolerance, so small floating-point differences from
    /// rotations still pass.
    /// </summary>
    static void Near(XYZ expected, XYZ actual) => Assert.True((expected - actual).IsZeroLength(), $"{expected} != {actual}");

    #endregion

    [Fact]
    public void RoomScan_gives_rooms_per_level_and_rolls_back_temporary_rooms()
    {
        var doc = new Document();
        var l0 = doc.Add(new Level { Name = "L0" });
        var l1 = doc.Add(new Level { Name = "L1", Elevation = 10 });
        // Kitchen: clockwise finish loop with a redundant corner, and a column (hole).
        var column = Rect(1.8, 1.3, 2.2, 1.7);
        // The column rectangle is a second loop, so it becomes a hole in both the centre and the
        // finish boundary.
        var centre = Loops(Rect(-0.1, -0.1, 4.1, 3.1), column);
        // This loop runs clockwise and adds (2,0) on the straight bottom edge; the scan is
        // expected to drop that corner and turn the loop counterclockwise.
        var finish = Loops(new[] { P(0, 0), P(0, 3), P(4, 3), P(4, 0), P(2, 0) }, column);
        doc.get_PlanTopology(l0).Circuits.Add(new PlanCircuit(centre, finish));
        var kitchen = doc.Add(new Room("Kitchen") { CenterBoundary = centre, FinishBoundary = finish, Location = new LocationPoint(P(1, 1)), LevelId = l0.Id });
        // A circuit with no room on it makes the scan place a temporary room, which the final
        // assertion expects to be gone afterwards.
        AddSpace(doc, l0, 4.2, 0, 8, 3); // no room: a temporary one is made
        var chair = AddType(doc, "Chair", "Oak");
        AddItem(doc, chair, l0, P(1, 1));
        AddItem(doc, AddType(doc, "Table", "Pine"), l0, P(6, 1));
        // A room whose base lies 1 above its level is not found at the level's height: left out.
        var l2 = doc.Add(new Level { Name = "L2", Elevation = 20 });
        // The loop and room sit at z 21 while L2 is at elevation 20, so the room is not found at
        // its level's height.
        var loftLoop = Loops(Rect(0, 0, 4, 3, 21));
        doc.get_PlanTopology(l2).Circuits.Add(new PlanCircuit(loftLoop, loftLoop));
        var loft = doc.Add(new Room("Loft") { CenterBoundary = loftLoop, FinishBoundary = loftLoop, Location = new LocationPoint(P(1, 1, 21)), LevelId = l2.Id });

        var spaces = InterpolateCommand.CreateSpaces(doc);

        Assert.Empty(spaces[l1.Id]);
        Assert.Empty(spaces[l2.Id]);
        var rooms = spaces[l0.Id];
        Assert.Equal(2, rooms.Count);
        var k = rooms.Single(r => r.Name == "Kitchen");
        Assert.Equal(kitchen.Id.Value, k.Id);
        Assert.Equal(4, k.Outer.Finish.Points.Count);
        Assert.False(k.Outer.Finish.IsClockwise());
        // The finish area is 4 x 3 = 12; the centre loop covers 4.2 x 3.2 = 13.44, and the 0.4 x
        // 0.4 column covers 0.16.
        Assert.Equal(12, k.Outer.Finish.Area(), 9);
        Assert.Equal(4.2 * 3.2, k.Outer.Center.Area(), 9);
        Assert.Equal(0.16, Assert.Single(k.Holes).Finish.Area(), 9);
        Assert.Equal("Chair::::Oak", Assert.IsType<DocumentGeometryBlockInstance>(Assert.Single(k.Furniture)).Name);
        // Right, top and bottom centre lines run on or touch the neighbour's (area 4 x 3.2).
        Assert.Equal(new[] { 0, 12.8, 12.8, 12.8 }, k.AverageAreaConnectingRoomOnSegments.Order().Select(a => Math.Round(a, 9)));

        var temporary = rooms.Single(r => r != k);
        Assert.Null(temporary.Id);
        Assert.Equal("Table::::Pine", Assert.IsType<DocumentGeometryBlockInstance>(Assert.Single(temporary.Furniture)).Name);
        // The temporary room's neighbour is the kitchen, whose centre area is 13.44; the kitchen's
        // figures are 12.8 because the neighbouring centre loop spans 4.1..8.1 by -0.1..3.1.
        Assert.Equal(new[] { 0, 13.44, 13.44, 13.44 }, temporary.AverageAreaConnectingRoomOnSegments.Order().Select(a => Math.Round(a, 9)));
        // Only the rooms added by the test remain, so the scan's temporary room was rolled back.
        Assert.Equal(new[] { kitchen, loft }, new FilteredElementCollector(doc).OfClass(typeof(Room)));
    }

    [Fact]
    public void ProjectLibrary_adds_learnable_rooms_and_family_types_once()
    {
        var a = Path.Combine(AppData, "a.rvt");
        var b = Path.Combine(AppData, "b.rvt");
        Project(a, (4, 3));
        Project(b, (4, 3), (6, 3)); // the 4 x 3 office repeats project a's
        var library = Path.Combine(AppData, "library.json");

        // Both saved projects go to the library in one call; the chair type occurs in both of
        // them.
        ProjectLibraryManager.ProcessNewProjects(new Autodesk.Revit.ApplicationServices.Application(), library, new List<string> { a, b });

        var saved = IO.LoadDataSet(library);
        // Two rooms remain, a's 4 x 3 and b's 6 x 3, so the office b repeats from a is not stored
        // twice.
        Assert.Equal(new[] { (a, 12.0), (b, 18.0) }, saved.Rooms.Select(r => (r.FilePath, Math.Round(r.Finish.Area(), 9))).OrderBy(r => r.Item2));
        var chair = Assert.Single(saved.FamilySymbols);
        Assert.Equal("Chair::::Oak", chair.FullName);
        Assert.True(File.Exists(chair.FamilyPath));
        // The chair type's box is 0.5 x 0.5, so its single top outline has area 0.25.
        Assert.Equal(0.25, Assert.Single(chair.Drawing).Area(), 9);
    }

    [Fact]
    public void FillCore_clusters_library_with_this_document_and_adds_missing_drawings()
    {
        // An unsaved document supplies library rooms of 4 x 3 and 6 x 4, each holding a chair. The
        // chair's FamilySymbolData starts with no family path and no drawing.
        var library = Project(null, (4, 3), (6, 4));
        var source = new SourceData(CreateDataset.CreateValidRooms(InterpolateCommand.CreateSpaces(library).SelectMany(r => r.Value).ToList()),
            new List<FamilySymbolData> { new("Chair", "Oak", null, new()) });
        // Gives the library rooms a file path other than the current document's, so their clusters
        // count as not in the current project.
        source.Rooms.ForEach(r => r.FilePath = "library.rvt");
        var doc = Project(Path.Combine(AppData, "current.rvt"), (5, 3.5));
        var level = (Level)new FilteredElementCollector(doc).OfClass(typeof(Level)).First();
        AddItem(doc, AddType(doc, "Desk", "Pine", Box(0, 0, 1.2, 0.6)), level, P(3, 2));
        // The empty room lies at x 40..45, far from the 5 x 3.5 room at the origin, so the target
        // is a room without furniture.
        AddSpace(doc, level, 40, 0, 45, 3.5, "Empty");
        var rooms = InterpolateCommand.CreateSpaces(doc);
        var target = rooms[level.Id].Single(r => !r.Furniture.Any()).ToSimplified();
        // The target is turned counterclockwise and projected onto the XY plane before clustering.
        target.Finish.MakeCCW();
        target.Finish.ProjectXY();

        var clusters = FillCommand.CreateRoomClusters(RevitUtils.GetDisplayPath(doc), rooms, target, source);

        // The library's chair layout at two sizes, and this document's chair and desk.
        Assert.Equal(new[] { new[] { false, false }, new[] { true } }, clusters.Select(c => c.Statistics.InCurrentProject));
        var candidates = new Filler(clusters, target).Run().SelectMany(c => c).ToList();
        Assert.NotEmpty(candidates);
        Assert.Contains(candidates, c => c.ContentElements.Any(e => e.Name == "Desk::::Pine"));
        // Adds a FamilySymbolData with a drawing for each type used by the candidates and missing
        // from the list; the desk box of 1.2 x 0.6 gives area 0.72.
        FillCommand.GetFurnitureSymbolDrawings(candidates, doc, source.FamilySymbols);
        Assert.Equal(new[] { "Chair::::Oak", "Desk::::Pine" }, source.FamilySymbols.Select(f => f.FullName));
        Assert.Equal(0.72, Assert.Single(source.FamilySymbols[1].Drawing).Area(), 9);
    }

    [Fact]
    public void PlacingLayout_places_each_type_at_its_transform_loading_missing_families()
    {
        var doc = new Document();
        // The chair type is already in the document, while the desk exists only in the family file
        // saved next and listed in the library.
        AddType(doc, "Chair", "Oak");
        var familyDoc = new Document();
        familyDoc.Add(new FamilySymbol(familyDoc.Add(new Family { Name = "Desk" }), "Pine"));
        var deskPath = Path.Combine(AppData, "Desk.rfa");
        familyDoc.SaveAs(deskPath, new SaveAsOptions { OverwriteExistingFile = true });
        var library = new SourceData(new(), new List<FamilySymbolData> { new("Desk", "Pine", deskPath, new()) });
        // Rhino applies the right-hand factor first: a quarter turn about Z at the origin, then a
        // shift by (2, 1). The x axis therefore maps to (0,1), the hand orientation, and the y
        // axis maps to (-1,0), the facing orientation.
        var turned = RhinoTransform.Translation(new Vector3d(2, 1, 0)) * RhinoTransform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin);
        var candidate = new Candidate(new[] { new ContentElement("Chair::::Oak", turned), new ContentElement("Desk::::Pine", RhinoTransform.Translation(new Vector3d(5, 0, 0))) }, null!);

        FillCommand.AddPickedCandidateToDoc(doc, library, candidate);

        var placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
        // The desk family is loaded from its file, so both types are placed.
        Assert.Equal(new[] { "Chair", "Desk" }, placed.Select(p => p.Symbol.FamilyName));
        Near(P(2, 1), ((LocationPoint)placed[0].Location!).Point);
        Near(P(0, 1), placed[0].HandOrientation);
        Near(P(-1, 0), placed[0].FacingOrientation);
        Near(P(5, 0), ((LocationPoint)placed[1].Location!).Point);
        Assert.False(placed.Any(p => p.Mirrored));

        // In the plan view of an upper floor the layout stands on that level, in its room.
        var upper = doc.Add(new Level { Name = "L1", Elevation = 12 });
        doc.ActiveView = doc.Add(new View { GenLevel = upper });
        AddSpace(doc, upper, -1, -1, 7, 4, "Office");
        FillCommand.AddPickedCandidateToDoc(doc, library, candidate);
        // The first two instances are the ones placed on level 0 above, so skipping them leaves
        // the copies placed on the upper level.
        var onUpper = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Skip(2).ToList();
        // The placement point takes z 12 from the upper level's elevation.
        Near(P(2, 1, 12), ((LocationPoint)onUpper[0].Location!).Point);
        Assert.All(onUpper, p => Assert.Equal((upper.Id, "Office"), (p.LevelId, p.Room?.Name)));
    }

    /// <summary>The pane's CreateDiff, step by step, on the current floor against another.</summary>
    static Diff CompareFloors(Document doc, Level current, Level other)
    {
        // Instances on the current floor are treated as past and those on the other floor as
        // present. The present geometries are shifted by current minus other elevation; comparing
        // L1 (10) against L0 (0) lifts L0's items by 10, onto L1's height.
        var filter = new FilterByCategory(AddinUtils.supportedCategories);
        var past = filter.GetAllInstancesFromDocument(doc, current);
        var present = filter.GetAllInstancesFromDocument(doc, other);
        var pastGeometries = AddinUtils.CreateDocumentGeometries(doc, past.ToList(), 0);
        var presentGeometries = AddinUtils.CreateDocumentGeometries(doc, present.ToList(), current.Elevation - other.Elevation);
        presentGeometries.ForEach(g => g.External = true);
        // Present geometries are passed first and marked External, so Added means found only on
        // the current floor and Removed means found only on the other floor.
        return new Classifier().Run(presentGeometries.ToArray(), pastGeometries.ToArray(),
            present.Select(id => id.ToGuid()).ToHashSet(), past.Select(id => id.ToGuid()).ToHashSet());
    }

    /// <summary>
    /// L0 holds chairs A at (1,1) and B at (5,5). L1 holds chair B at the same plan point, a chair
    /// at (1.5,3) with the given mark, and a desk found only on L1. Each instance's Level parameter
    /// names its own level, so that value always differs between floors.
    /// </summary>
    static (Document Doc, Level L0, Level L1, FamilyInstance Moved, FamilyInstance Added) TwoFloors(string upperMark = "A")
    {
        var doc = new Document();
        var l0 = doc.Add(new Level { Name = "L0" });
        var l1 = doc.Add(new Level { Name = "L1", Elevation = 10 });
        var chair = AddType(doc, "Chair", "Oak");
        Parameter LevelOf(Level l) => new(new Definition("Level"), l.Id);
        Parameter Mark(string m) => new(new Definition("Mark"), m);
        AddItem(doc, chair, l0, P(1, 1), LevelOf(l0), Mark("A"));
        AddItem(doc, chair, l0, P(5, 5), LevelOf(l0), Mark("B"));
        var moved = AddItem(doc, chair, l1, P(1.5, 3, 10), LevelOf(l1), Mark(upperMark));
        AddItem(doc, chair, l1, P(5, 5, 10), LevelOf(l1), Mark("B"));
        var added = AddItem(doc, AddType(doc, "Desk", "Pine"), l1, P(8, 8, 10), LevelOf(l1));
        return (doc, l0, l1, moved, added);
    }

    /// <summary>
    /// Each test sets the matching mode explicitly, with threshold 0.001 and auto-suggest on.
    /// </summary>
    static void Matching(ParameterMatching matching) => SettingsManager.UpdateSettings(new Settings(matching, 0.001, true));

    [Fact]
    public void FloorCompare_reports_the_moved_and_the_added_chair()
    {
        var (doc, l0, l1, moved, added) = TwoFloors();
        Matching(ParameterMatching.All);

        var diff = CompareFloors(doc, l1, l0);

        Assert.Equal(added.Id, Assert.Single(diff.Added).ToElementId());
        Assert.Empty(diff.Removed);
        // The chair at (1.5,3) is expected to pair with chair A at (1,1) as a moved instance, not
        // as an addition.
        Assert.Contains(diff.InferredIsometricallyTransformed, dt => dt.Source.ToElementId() == moved.Id || dt.Target.ToElementId() == moved.Id);
        var data = ((DocumentGeometryBase)AddinUtils.CreateDocumentGeometries(doc, new List<ElementId> { moved.Id }, 0)[0]).Data!;
        Assert.Equal("A", data["Mark"]);
        // Under All matching the Mark is kept in the data but the Level parameter is not, which
        // lets chairs on different levels still pair.
        Assert.False(data.ContainsKey("Level"));
    }

    /// <summary>
    /// Clearing the cached static settings makes the next CurrentSettings read the file again. The
    /// null-forgiving operator only silences the compiler, so if the private field is renamed
    /// GetField returns null and the call throws.
    /// </summary>
    static void ResetSettings() =>
        typeof(SettingsManager).GetField("_currentSettings", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);

    /// <summary>
    /// Reads the settings path through reflection from the same private static state.
    /// </summary>
    static string SettingsFile =>
        (string)typeof(SettingsManager).GetField("_settingsFilePath", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    [Fact]
    public void Settings_default_without_file_round_trip_and_default_on_malformed_file()
    {
        // With no file and no cached copy, CurrentSettings is expected to give the defaults: All,
        // 0.001 and auto-suggest on.
        File.Delete(SettingsFile);
        ResetSettings();
        var defaults = SettingsManager.CurrentSettings;
        Assert.Equal((ParameterMatching.All, 0.001, true), (defaults.ParameterMatching, defaults.SimilarityThreshold, defaults.AutoSuggest));

        SettingsManager.UpdateSettings(new Settings(ParameterMatching.SubSet, 0.1, false));
        // Clearing the cache before reading proves that the values came back from the file and not
        // from memory.
        ResetSettings();
        var read = SettingsManager.CurrentSettings;
        Assert.Equal((ParameterMatching.SubSet, 0.1, false), (read.ParameterMatching, read.SimilarityThreshold, read.AutoSuggest));

        // An unparseable file makes CurrentSettings fall back to the defaults.
        File.WriteAllText(SettingsFile, "{ not json");
        ResetSettings();
        Assert.Equal(ParameterMatching.All, SettingsManager.CurrentSettings.ParameterMatching);
        Assert.True(SettingsManager.CurrentSettings.AutoSuggest);
    }

    [Fact]
    public void Licence_is_refused_here_and_LicenseExists_follows_the_file()
    {
        // The fresh HOME has no licence file, and checking with 5 is refused with type 0.
        Assert.False(Licensing.LicenseExists());
        Assert.False(Licensing.CheckLicense(5, out int type));
        Assert.Equal(0, type);

        var mail = "someone@example.com";
        // A licence written in the expected format makes LicenseExists true, yet the check is
        // still refused.
        Check.SaveLicense(Utilities.GetLicensePath(AppNames.SpaceFill), new SharedLicensing.Input(mail: mail, finger: mail,
            creationDate: DateTime.Now, expirationDate: DateTime.Now, fullName: "Some One", fromSupport: false, legacy: false,
            _toolName: AppNames.SpaceFill, seats: 0));
        Assert.True(Licensing.LicenseExists());
        Assert.False(Licensing.CheckLicense(0, out type));
        Assert.Equal(0, type);

        // LicenseExists looks only at whether the file is present, so unreadable contents still
        // count as existing while the check fails.
        File.WriteAllText(Utilities.GetLicensePath(AppNames.SpaceFill), "garbage");
        Assert.True(Licensing.LicenseExists());
        Assert.False(Licensing.CheckLicense(5, out _));
    }

    [Fact]
    public void AutoSuggest_queues_one_scan_for_an_edit_on_a_level_and_none_otherwise()
    {
        var doc = new Document();
        var level = doc.Add(new Level { Name = "L0" });
        doc.ActiveView = doc.Add(new View { GenLevel = level });
        var app = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
        var edit = new List<ElementId> { new(42) };
        var none = new List<ElementId>();
        int Scans(UndoOperation operation, List<ElementId> changed, bool autoSuggest = true)
        {
            // Any events queued by earlier cases are run and discarded, so each count covers only
            // this call's two changes.
            ExternalEvent.RunQueued(app);
            SettingsManager.UpdateSettings(new Settings(ParameterMatching.All, 0.001, autoSuggest));
            // The same change is reported twice; the assertions expect just one queued scan, so a
            // repeated request does not queue a second one.
            Manager.OnControlledApplicationDocumentChanged(this, new DocumentChangedEventArgs(doc, operation, none, changed, none));
            Manager.OnControlledApplicationDocumentChanged(this, new DocumentChangedEventArgs(doc, operation, none, changed, none));
            // The scan handler runs here up to the pane, a WPF type that doesn't load on this
            // machine: Revit would report that failure, and so does the stand-in's idle loop.
            return ExternalEvent.RunQueued(app).Count(report => report.StartsWith("SpaceFill Room Scan ExternalEvent"));
        }

        Assert.Equal(1, Scans(UndoOperation.NoOperation, edit));
        // The request records the level of the active plan view.
        Assert.Equal(level.Id, Manager._lastRequest.LevelId);
        // Undo and redo, a change with no modified ids, auto-suggest turned off, and a view with
        // no level each queue no scan.
        Assert.Equal(0, Scans(UndoOperation.TransactionUndone, edit));
        Assert.Equal(0, Scans(UndoOperation.TransactionRedone, edit));
        Assert.Equal(0, Scans(UndoOperation.NoOperation, none));
        Assert.Equal(0, Scans(UndoOperation.NoOperation, edit, autoSuggest: false));
        doc.ActiveView.GenLevel = null;
        Assert.Equal(0, Scans(UndoOperation.NoOperation, edit));
    }

    [Fact]
    public void RoomScan_takes_only_point_placed_instances_of_furniture_like_categories()
    {
        var doc = new Document();
        var level = doc.Add(new Level { Name = "L0" });
        AddSpace(doc, level, 0, 0, 6, 4, "Office");
        AddItem(doc, AddType(doc, "Chair", "Oak"), level, P(1, 1));
        var curveBased = AddType(doc, "Shelf", "Wall");
        // Curve-based and adaptive families, a floor-category item, a curve-located instance and
        // an item outside the room are each expected to be left out.
        curveBased.Family!.FamilyPlacementType = FamilyPlacementType.CurveBased;
        AddItem(doc, curveBased, level, P(2, 1));
        var adaptive = AddType(doc, "Truss", "A");
        adaptive.Family!.FamilyPlacementType = FamilyPlacementType.Adaptive;
        AddItem(doc, adaptive, level, P(3, 1));
        AddItem(doc, AddType(doc, "Slab", "S"), level, P(4, 1)).Category = Cat(BuiltInCategory.OST_Floors);
        AddItem(doc, AddType(doc, "Bench", "B"), level, P(5, 1)).Location = new LocationCurve(new Line(P(5, 1), P(5, 2)));
        // Plumbing fixtures count as furniture-like, so the sink is kept along with the chair.
        AddItem(doc, AddType(doc, "Sink", "S"), level, P(5, 3)).Category = Cat(BuiltInCategory.OST_PlumbingFixtures);
        AddItem(doc, AddType(doc, "Lamp", "L"), level, P(20, 20));

        var office = Assert.Single(InterpolateCommand.CreateSpaces(doc, level.Id)[level.Id]);

        Assert.Equal(new[] { "Chair::::Oak", "Sink::::S" }, office.Furniture.Cast<DocumentGeometryBlockInstance>().Select(f => f.Name).Order());
    }

    [Fact]
    public void Outlines_unite_overlapping_tops_read_meshes_and_nested_instances()
    {
        var doc = new Document();
        // Boxes 0..2 by 0..1 and 1..2 by 0..2 overlap in a 1 x 1 square, so their united top
        // outline covers 2 + 2 - 1 = 3.
        AddType(doc, "Sofa", "L", Box(0, 0, 2, 1), Box(1, 0, 2, 2, 0.5));
        // Two top triangles of a unit square, one side triangle and one facing down.
        var mesh = new Mesh(new[] { P(0, 0, 1), P(1, 0, 1), P(1, 1, 1), P(0, 1, 1), P(0, 0, 0) }, new[] { 0, 1, 2, 0, 2, 3, 0, 1, 4, 0, 3, 2 });
        AddType(doc, "Rug", "Mesh", mesh);
        // The origin is (10,0,0) with identity axes, so the nested geometry is shifted 10 along x.
        var shifted = new Autodesk.Revit.DB.Transform(P(10, 0), P(1, 0), P(0, 1), P(0, 0, 1));
        AddType(doc, "Set", "Nested", new GeometryInstance(new GeometryElement(new[] { Box(0, 0, 1, 1) }), shifted));

        var sofa = Assert.Single(Outlines.GetTopOutlinesForSymbol(doc, "Sofa", "L"));
        Assert.Equal(3, sofa.Area(), 9);
        Assert.Equal(1, Assert.Single(Outlines.GetTopOutlinesForSymbol(doc, "Rug", "Mesh")).Area(), 9);
        var set = Assert.Single(Outlines.GetTopOutlinesForSymbol(doc, "Set", "Nested"));
        Assert.Equal(1, set.Area(), 9);
        Assert.All(set.Points, p => Assert.InRange(p.X, 10 - 1e-9, 11 + 1e-9));
        // An unknown type name gives no outlines rather than an error.
        Assert.Empty(Outlines.GetTopOutlinesForSymbol(doc, "Sofa", "Missing"));
        AddType(doc, "Set", "NestedRug", new GeometryInstance(new GeometryElement(new[] { mesh }), shifted));
        Assert.All(Assert.Single(Outlines.GetTopOutlinesForSymbol(doc, "Set", "NestedRug")).Points, p => Assert.InRange(p.X, 10 - 1e-9, 11 + 1e-9));
    }

    [Fact]
    public void FloorCompare_parameter_matching_decides_which_chairs_pair()
    {
        var (doc, l0, l1, moved, _) = TwoFloors(upperMark: "Z");
        // The first instance found on L0 is taken as the chair marked A.
        var lower = new FilterByCategory(AddinUtils.supportedCategories).GetAllInstancesFromDocument(doc, l0)[0];

        Matching(ParameterMatching.All);
        var all = CompareFloors(doc, l1, l0);
        // With All matching, mark Z differs from A, so the moved chair shows as added and chair A
        // as removed.
        Assert.Contains(moved.Id, all.Added.Select(g => g.ToElementId()));
        Assert.Equal(lower, Assert.Single(all.Removed).ToElementId());

        // None and SubSet pair the moved chair with chair A despite the mark, and neither mode
        // keeps parameter data on the geometry.
        foreach (var matching in new[] { ParameterMatching.None, ParameterMatching.SubSet })
        {
            Matching(matching);
            var diff = CompareFloors(doc, l1, l0);
            Assert.Empty(diff.Removed);
            Assert.DoesNotContain(moved.Id, diff.Added.Select(g => g.ToElementId()));
            Assert.Null(((DocumentGeometryBase)AddinUtils.CreateDocumentGeometries(doc, new List<ElementId> { moved.Id }, 0)[0]).Data);
        }
        // The static setting is set back to All so that later tests see the default mode.
        Matching(ParameterMatching.All);
    }

    [Fact]
    public void PlacingLayout_mirrors_as_the_transform_does_and_skips_types_it_cannot_have()
    {
        var doc = new Document();
        AddType(doc, "Chair", "Oak");
        // The desk's family path points at a file that does not exist and the bed is not in the
        // library, so the chair is the only instance placed.
        var library = new SourceData(new(), new List<FamilySymbolData> { new("Desk", "Pine", Path.Combine(AppData, "none.rfa"), new()) });
        // Applied right to left: reflect in the plane through the origin with normal X, turn 0.5
        // radians about Z, then shift by (3,2).
        var mirror = RhinoTransform.Translation(new Vector3d(3, 2, 0)) * RhinoTransform.Rotation(0.5, Vector3d.ZAxis, Point3d.Origin)
            * RhinoTransform.Mirror(new Rhino.Geometry.Plane(Point3d.Origin, Vector3d.XAxis));
        var candidate = new Candidate(new[]
        {
            new ContentElement("Chair::::Oak", mirror), new ContentElement("Desk::::Pine", mirror), new ContentElement("Bed::::King", mirror),
        }, null!);

        FillCommand.AddPickedCandidateToDoc(doc, library, candidate);

        var chair = (FamilyInstance)Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)));
        Assert.True(chair.Mirrored);
        // The origin and the three unit axis tips, mapped by the transform, are where the placed
        // chair's descriptor points must lie.
        var frame = new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 1) }.Select(p => mirror * p);
        var read = ConversionFamilyInstance.DocumentGeometry(chair)!.DescriptorPoints;
        Assert.All(frame.Zip(read), p => Assert.True(p.First.DistanceTo(p.Second) < 1e-9, $"{p.First} != {p.Second}"));
    }
}
