// Stand-in for Revit's API (Autodesk.Revit.DB document, transactions, collectors, plan circuits):
// Revit can't be had here. Only the members the add-in calls; the host's plain work done for real.
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB;

/// <summary>
/// A model: the elements a test adds, one plan topology per level, and a path once saved. Documents
/// saved under a path are kept for Application.OpenDocumentFile (and an empty file marks the path).
/// </summary>
public class Document
{
    private static readonly Dictionary<string, Document> savedDocuments = new();
    private readonly List<Element> elements = new();
    private readonly Dictionary<ElementId, PlanTopology> topologies = new();
    private long nextId = 1;

    public Document(string pathName = "")
    {
        PathName = pathName;
        Create = new Creation.Document(this);
    }

    public string PathName { get; private set; }

    /// <summary>The file's name without extension once saved; until then the title given.</summary>
    public string Title
    {
        get => PathName.Length > 0 ? Path.GetFileNameWithoutExtension(PathName) : title;
        set => title = value;
    }

    private string title = string.Empty;
    public View ActiveView { get; set; }
    public Creation.Document Create { get; }

    internal Transaction OpenTransaction { get; set; }
    internal IEnumerable<Element> Elements => elements;

    /// <summary>Adds the element (an id given when it has none); inside a transaction it is created by it.</summary>
    public T Add<T>(T element) where T : Element
    {
        if (element.Id == ElementId.InvalidElementId)
            element.Id = new ElementId(nextId);
        nextId = Math.Max(nextId, element.Id.Value + 1);
        element.Document = this;
        elements.Add(element);
        OpenTransaction?.Created.Add(element);
        return element;
    }

    internal void Remove(Element element) => elements.Remove(element);

    public Element GetElement(ElementId id) => elements.FirstOrDefault(e => e.Id == id);

    public PlanTopology get_PlanTopology(Level level)
    {
        if (!topologies.TryGetValue(level.Id, out var topology))
            topologies[level.Id] = topology = new PlanTopology(this);
        return topology;
    }

    /// <summary>The first placed room whose boundary holds the point.</summary>
    public Room GetRoomAtPoint(XYZ point) => elements.OfType<Room>().FirstOrDefault(r => r.IsPointInRoom(point));

    /// <summary>Opens the family's own document, under the file the family was loaded from, holding the family and its types.</summary>
    public Document EditFamily(Family family)
    {
        var familyDocument = new Document(family.PathName);
        familyDocument.AddCopyOf(family, this, family.PathName);
        return familyDocument;
    }

    /// <summary>
    /// Loads the family of the family document saved under the path, with its types; false when
    /// no family is saved there or one of that name is loaded already.
    /// </summary>
    public bool LoadFamily(string filename, out Family family)
    {
        family = null;
        var fullPath = Path.GetFullPath(filename);
        if (!File.Exists(fullPath) || !savedDocuments.TryGetValue(fullPath, out var familyDocument))
            return false;
        var loaded = familyDocument.elements.OfType<Family>().FirstOrDefault();
        if (loaded == null || elements.OfType<Family>().Any(f => f.Name == loaded.Name))
            return false;
        family = AddCopyOf(loaded, familyDocument, fullPath);
        return true;
    }

    private Family AddCopyOf(Family family, Document source, string pathName)
    {
        var copy = Add(new Family { Name = family.Name, Category = family.Category, FamilyPlacementType = family.FamilyPlacementType, IsInPlace = family.IsInPlace, PathName = pathName });
        foreach (var symbol in source.elements.OfType<FamilySymbol>().Where(s => s.Family == family).ToList())
            Add(new FamilySymbol(copy, symbol.Name) { Category = symbol.Category, GeometryElement = symbol.GeometryElement });
        return copy;
    }

    public void SaveAs(string path, SaveAsOptions options)
    {
        var fullPath = Path.GetFullPath(path);
        if (File.Exists(fullPath) && !options.OverwriteExistingFile)
            throw new IOException($"File exists: {fullPath}");
        File.WriteAllBytes(fullPath, Array.Empty<byte>());
        savedDocuments[fullPath] = this;
        PathName = fullPath;
    }

    public void Close(bool saveModified)
    {
        if (saveModified && PathName.Length > 0)
            savedDocuments[Path.GetFullPath(PathName)] = this;
    }

    internal static Document Open(string path) =>
        savedDocuments.TryGetValue(Path.GetFullPath(path), out var document) && File.Exists(path)
            ? document
            : throw new FileNotFoundException("No document saved under this path.", path);
}

public class SaveAsOptions
{
    public bool OverwriteExistingFile { get; set; }
}

/// <summary>Elements added to the document between Start and RollBack (or Dispose without Commit) are removed again.</summary>
public class Transaction : IDisposable
{
    private readonly Document document;

    public Transaction(Document document, string name)
    {
        this.document = document;
    }

    internal List<Element> Created { get; } = new();

    public void Start() => document.OpenTransaction = this;

    public void Commit() => document.OpenTransaction = null;

    public void RollBack()
    {
        Created.ForEach(document.Remove);
        Created.Clear();
        document.OpenTransaction = null;
    }

    public void Dispose()
    {
        if (document.OpenTransaction == this)
            RollBack();
    }
}

public class FilteredElementCollector : IEnumerable<Element>
{
    private IEnumerable<Element> elements;

    public FilteredElementCollector(Document document)
    {
        elements = document.Elements;
    }

    public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
    public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);
    public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);

    private FilteredElementCollector Where(Func<Element, bool> test)
    {
        elements = elements.Where(test);
        return this;
    }

    public IList<Element> ToElements() => elements.ToList();

    public IEnumerator<Element> GetEnumerator() => ToElements().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class ElementFilter
{
    internal abstract bool PassesFilter(Element element);
}

public class ElementMulticategoryFilter : ElementFilter
{
    private readonly HashSet<BuiltInCategory> categories;

    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories)
    {
        this.categories = categories.ToHashSet();
    }

    internal override bool PassesFilter(Element element) =>
        element.Category is { } category && categories.Contains(category.BuiltInCategory);
}

public enum SpatialElementBoundaryLocation
{
    Finish,
    Center,
}

public class SpatialElementBoundaryOptions
{
    public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
}

public class BoundarySegment
{
    private readonly Curve curve;

    public BoundarySegment(Curve curve)
    {
        this.curve = curve;
    }

    public Curve GetCurve() => curve;
}

/// <summary>The closed regions (circuits) a level's bounding walls and lines make.</summary>
public class PlanTopology
{
    internal PlanTopology(Document document)
    {
        Circuits = new PlanCircuitSet(document);
    }

    public PlanCircuitSet Circuits { get; }
}

public class PlanCircuitSet : IEnumerable<PlanCircuit>
{
    private readonly Document document;
    private readonly List<PlanCircuit> circuits = new();

    internal PlanCircuitSet(Document document)
    {
        this.document = document;
    }

    public void Add(PlanCircuit circuit)
    {
        circuit.Document = document;
        circuits.Add(circuit);
    }

    public IEnumerator<PlanCircuit> GetEnumerator() => circuits.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A closed region of a level, by its loops at the walls' centre lines and at their finish faces.</summary>
public class PlanCircuit
{
    public PlanCircuit(IList<IList<BoundarySegment>> centerBoundary, IList<IList<BoundarySegment>> finishBoundary)
    {
        CenterBoundary = centerBoundary;
        FinishBoundary = finishBoundary;
    }

    public IList<IList<BoundarySegment>> CenterBoundary { get; }
    public IList<IList<BoundarySegment>> FinishBoundary { get; }
    internal Document Document { get; set; }

    internal XYZ PointInsideAtBase => Boundaries.PointInside(FinishBoundary) + new XYZ(0, 0, Boundaries.BaseZ(FinishBoundary));

    /// <summary>Whether a placed room of the document lies in this circuit.</summary>
    public bool IsRoomLocated => Document?.GetRoomAtPoint(PointInsideAtBase) != null;

    public UV GetPointInside()
    {
        var point = Boundaries.PointInside(FinishBoundary);
        return new UV(point.X, point.Y);
    }
}

/// <summary>Boundary loops seen from above: the largest loop is the outline, the others are holes.</summary>
internal static class Boundaries
{
    internal static List<XYZ> LoopPoints(IList<BoundarySegment> loop) =>
        loop.SelectMany(s => s.GetCurve().Tessellate().SkipLast(1)).ToList();

    private static (List<XYZ> Outer, List<List<XYZ>> Holes) Split(IList<IList<BoundarySegment>> loops)
    {
        var points = loops.Select(LoopPoints).OrderByDescending(l => Math.Abs(PlanarMath.Normal(l).Z)).ToList();
        return (points[0], points.Skip(1).ToList());
    }

    internal static double BaseZ(IList<IList<BoundarySegment>> loops) => loops[0][0].GetCurve().GetEndPoint(0).Z;

    internal static bool ContainsXY(IList<IList<BoundarySegment>> loops, XYZ point)
    {
        var (outer, holes) = Split(loops);
        return PlanarMath.ContainsXY(outer, point) && !holes.Any(h => PlanarMath.ContainsXY(h, point));
    }

    /// <summary>The centre of the first triangle of the outline that lies outside every hole.</summary>
    internal static XYZ PointInside(IList<IList<BoundarySegment>> loops)
    {
        var outer = Split(loops).Outer;
        return PlanarMath.Triangulate(outer, PlanarMath.Normal(outer))
            .Select(t => new XYZ((outer[t[0]].X + outer[t[1]].X + outer[t[2]].X) / 3, (outer[t[0]].Y + outer[t[1]].Y + outer[t[2]].Y) / 3, 0))
            .First(p => ContainsXY(loops, p));
    }
}
