// Stand-in for Revit's API (Autodesk.Revit.DB geometry): Revit can't be had here. Only the members
// the add-in calls, as plain holders a test can build; the geometry work is done for real.
namespace Autodesk.Revit.DB;

public class XYZ
{
    public XYZ(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public static XYZ operator +(XYZ a, XYZ b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static XYZ operator -(XYZ a, XYZ b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    internal double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
    internal XYZ Multiply(double f) => new(X * f, Y * f, Z * f);
    public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;

    public static XYZ BasisZ { get; } = new(0, 0, 1);

    public XYZ Normalize() => Multiply(1 / GetLength());
    public XYZ Negate() => Multiply(-1);
    public bool IsZeroLength() => GetLength() < 1e-9;

    public XYZ CrossProduct(XYZ o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

    public override string ToString() => $"({X}, {Y}, {Z})";
}

public class UV
{
    public UV(double u, double v)
    {
        U = u;
        V = v;
    }

    public double U { get; }
    public double V { get; }
}

/// <summary>
/// An affine map: a point p goes to Origin + p.X * BasisX + p.Y * BasisY + p.Z * BasisZ.
/// </summary>
public class Transform
{
    public Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
    {
        Origin = origin;
        BasisX = basisX;
        BasisY = basisY;
        BasisZ = basisZ;
    }

    public XYZ Origin { get; }
    public XYZ BasisX { get; }
    public XYZ BasisY { get; }
    public XYZ BasisZ { get; }

    public static Transform Identity => new(new XYZ(0, 0, 0), new XYZ(1, 0, 0), new XYZ(0, 1, 0), new XYZ(0, 0, 1));

    public bool IsIdentity =>
        new[] { Origin, BasisX - new XYZ(1, 0, 0), BasisY - new XYZ(0, 1, 0), BasisZ - new XYZ(0, 0, 1) }.All(v => v.IsZeroLength());

    public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

    internal XYZ OfVector(XYZ v) => BasisX.Multiply(v.X) + BasisY.Multiply(v.Y) + BasisZ.Multiply(v.Z);

    /// <summary>This transform applied after the other one.</summary>
    public Transform Multiply(Transform other) =>
        new(OfPoint(other.Origin), OfVector(other.BasisX), OfVector(other.BasisY), OfVector(other.BasisZ));
}

public class GeometryObject
{
}

public abstract class Curve : GeometryObject
{
    public abstract bool IsClosed { get; }
    public abstract double GetEndParameter(int index);

    /// <summary>Point at a raw parameter, or at a normalized one (0 start, 1 end) when normalized is set.</summary>
    public abstract XYZ Evaluate(double parameter, bool normalized);

    public XYZ GetEndPoint(int index) => Evaluate(index, true);

    public virtual IList<XYZ> Tessellate() => new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };
}

public class Line : Curve
{
    private readonly XYZ start, end;

    public Line(XYZ start, XYZ end)
    {
        this.start = start;
        this.end = end;
    }

    /// <summary>
    /// Any two points are accepted, even equal ones, whereas Revit throws when they are closer than
    /// its short-curve tolerance. Equal points give a zero-length line, for which a raw Evaluate
    /// returns start.
    /// </summary>
    public static Line CreateBound(XYZ start, XYZ end) => new(start, end);

    public override bool IsClosed => false;
    public override double GetEndParameter(int index) => index == 0 ? 0 : (end - start).GetLength();

    public override XYZ Evaluate(double parameter, bool normalized)
    {
        var length = (end - start).GetLength();
        var t = normalized ? parameter : length > 0 ? parameter / length : 0;
        return start + (end - start).Multiply(t);
    }
}

/// <summary>
/// A circular arc parallel to XY around Center, from StartAngle to EndAngle (radians, measured from
/// +X towards +Y); a sweep of a full turn or more is a closed circle.
/// </summary>
public class Arc : Curve
{
    /// <summary>
    /// Revit's Arc has no public constructor and may lie in any plane. This stub models only arcs
    /// parallel to XY, with no direction or normal to set.
    /// </summary>
    public Arc(XYZ center, double radius, double startAngle, double endAngle)
    {
        Center = center;
        Radius = radius;
        StartAngle = startAngle;
        EndAngle = endAngle;
    }

    public XYZ Center { get; }
    public double Radius { get; }
    public double StartAngle { get; }
    public double EndAngle { get; }

    public override bool IsClosed => EndAngle - StartAngle >= 2 * Math.PI - 1e-9;
    public override double GetEndParameter(int index) => index == 0 ? StartAngle : EndAngle;

    public override XYZ Evaluate(double parameter, bool normalized)
    {
        var angle = normalized ? StartAngle + parameter * (EndAngle - StartAngle) : parameter;
        return Center + new XYZ(Radius * Math.Cos(angle), Radius * Math.Sin(angle), 0);
    }

    public override IList<XYZ> Tessellate()
    {
        // Uses segments of at most π/16 radians and never fewer than two: a quarter turn (π/2)
        // gives 8 segments and 9 points. Revit picks points by its own tolerance, so its point
        // counts may differ.
        var count = Math.Max(2, (int)Math.Ceiling(Math.Abs(EndAngle - StartAngle) / (Math.PI / 16)));
        return Enumerable.Range(0, count + 1).Select(i => Evaluate((double)i / count, true)).ToList();
    }
}

public class Options
{
    public bool ComputeReferences { get; set; }
    public bool IncludeNonVisibleObjects { get; set; }
    public ViewDetailLevel DetailLevel { get; set; }
}

public enum ViewDetailLevel
{
    Coarse,
}

public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
{
    private readonly List<GeometryObject> objects;

    public GeometryElement(IEnumerable<GeometryObject> objects)
    {
        this.objects = objects.ToList();
    }

    public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A placed copy of a symbol's geometry: the geometry in the symbol's space and its placement.</summary>
public class GeometryInstance : GeometryObject
{
    private readonly GeometryElement symbolGeometry;

    public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
    {
        this.symbolGeometry = symbolGeometry;
        Transform = transform;
    }

    public Transform Transform { get; }

    public GeometryElement GetSymbolGeometry() => symbolGeometry;
}

public class Solid : GeometryObject
{
    public Solid(IEnumerable<Face> faces)
    {
        Faces = new FaceArray(faces);
    }

    public FaceArray Faces { get; }

    /// <summary>The enclosed volume, from the faces' triangles (divergence theorem).</summary>
    public double Volume => Math.Abs(Faces.SelectMany(f => f.Triangulate().Triangles())
        .Sum(t => t[0].DotProduct(t[1].CrossProduct(t[2]))) / 6);
}

public class FaceArray : List<Face>
{
    public FaceArray(IEnumerable<Face> faces) : base(faces)
    {
    }

    public int Size => Count;
}

public abstract class Face
{
    public abstract Mesh Triangulate();

    internal abstract Face CreateTransformed(Transform transform);
}

/// <summary>A flat face bounded by one closed loop of points; its normal follows the loop's turn.</summary>
public class PlanarFace : Face
{
    private readonly List<XYZ> loop;

    /// <summary>
    /// Takes one outer loop only, so a face with holes cannot be built, whereas Revit's PlanarFace
    /// may carry several edge loops.
    /// </summary>
    public PlanarFace(IEnumerable<XYZ> loop)
    {
        this.loop = loop.ToList();
        var edges = this.loop.Select((p, i) => new Edge(new Line(p, this.loop[(i + 1) % this.loop.Count])));
        EdgeLoops = new EdgeArrayArray { new EdgeArray(edges) };
    }

    public XYZ FaceNormal => PlanarMath.Normal(loop).Normalize();
    public EdgeArrayArray EdgeLoops { get; }

    public override Mesh Triangulate() =>
        new(loop, PlanarMath.Triangulate(loop, PlanarMath.Normal(loop)).SelectMany(t => t).ToList());

    internal override Face CreateTransformed(Transform transform) => new PlanarFace(loop.Select(transform.OfPoint));
}

public class Edge
{
    private readonly Curve curve;

    public Edge(Curve curve)
    {
        this.curve = curve;
    }

    public Curve AsCurve() => curve;
}

public class EdgeArray : List<Edge>
{
    public EdgeArray(IEnumerable<Edge> edges) : base(edges)
    {
    }
}

public class EdgeArrayArray : List<EdgeArray>
{
}

/// <summary>Triangles over a vertex list, three vertex indexes per triangle.</summary>
public class Mesh : GeometryObject
{
    private readonly List<int> indexes;

    public Mesh(IEnumerable<XYZ> vertices, IEnumerable<int> triangleIndexes)
    {
        Vertices = vertices.ToList();
        indexes = triangleIndexes.ToList();
    }

    public IList<XYZ> Vertices { get; }
    public int NumTriangles => indexes.Count / 3;

    public MeshTriangle get_Triangle(int index) =>
        new(Vertices[indexes[3 * index]], Vertices[indexes[3 * index + 1]], Vertices[indexes[3 * index + 2]]);

    internal IEnumerable<XYZ[]> Triangles() =>
        Enumerable.Range(0, NumTriangles).Select(i => get_Triangle(i)).Select(t => new[] { t.get_Vertex(0), t.get_Vertex(1), t.get_Vertex(2) });
}

public class MeshTriangle
{
    private readonly XYZ[] vertices;

    public MeshTriangle(XYZ a, XYZ b, XYZ c)
    {
        vertices = new[] { a, b, c };
    }

    public XYZ get_Vertex(int index) => vertices[index];
}

public static class SolidUtils
{
    /// <summary>
    /// Applies any transform as given, whereas Revit requires a conformal transform (no skew or
    /// non-uniform scale) and throws otherwise.
    /// </summary>
    public static Solid CreateTransformed(Solid solid, Transform transform) =>
        new(solid.Faces.Select(f => f.CreateTransformed(transform)));
}

public enum TessellatedShapeBuilderFallback
{
    Abort,
}

public enum TessellatedShapeBuilderTarget
{
    Mesh,
}

public class TessellatedFace
{
    /// <summary>
    /// The material id is ignored here, whereas Revit keeps it with the face.
    /// </summary>
    public TessellatedFace(IList<XYZ> loop, ElementId materialId)
    {
        Loop = loop;
    }

    internal IList<XYZ> Loop { get; }
}

/// <summary>Gathers faces and builds them into one mesh of their triangles.</summary>
public class TessellatedShapeBuilder
{
    private readonly List<TessellatedFace> faces = new();
    private TessellatedShapeBuilderResult result;
    private bool faceSetOpen;

    public TessellatedShapeBuilderFallback Fallback { get; set; }
    public TessellatedShapeBuilderTarget Target { get; set; }

    /// <summary>
    /// isSolid is ignored, and Fallback and Target are never read. Revit uses them to decide
    /// whether to build a solid, build a mesh, or fail.
    /// </summary>
    public void OpenConnectedFaceSet(bool isSolid) => faceSetOpen = true;

    public void CloseConnectedFaceSet() => faceSetOpen = false;

    /// <summary>As in Revit, a face is added only to an open connected face set.</summary>
    public void AddFace(TessellatedFace face) =>
        faces.Add(faceSetOpen ? face : throw new InvalidOperationException("No connected face set is open."));

    public void Build()
    {
        var vertices = new List<XYZ>();
        var indexes = new List<int>();
        foreach (var face in faces)
        {
            indexes.AddRange(PlanarMath.Triangulate(face.Loop, PlanarMath.Normal(face.Loop)).SelectMany(t => t).Select(i => i + vertices.Count));
            vertices.AddRange(face.Loop);
        }
        // Always yields one Mesh holding every face's triangles, whatever Target says. Revit may
        // return solids or several objects, depending on Target and Fallback.
        result = new TessellatedShapeBuilderResult(new List<GeometryObject> { new Mesh(vertices, indexes) });
    }

    public TessellatedShapeBuilderResult GetBuildResult() => result ?? throw new InvalidOperationException("Build was not called.");
}

public class TessellatedShapeBuilderResult
{
    private readonly IList<GeometryObject> objects;

    internal TessellatedShapeBuilderResult(IList<GeometryObject> objects)
    {
        this.objects = objects;
    }

    public IList<GeometryObject> GetGeometricalObjects() => objects;
}

/// <summary>Plane polygon work the stand-in does for the host: normals, ear-clipping, point in loop.</summary>
internal static class PlanarMath
{
    /// <summary>Newell's normal, its length twice the loop's area.</summary>
    internal static XYZ Normal(IList<XYZ> loop)
    {
        double x = 0, y = 0, z = 0;
        for (int i = 0; i < loop.Count; i++)
        {
            XYZ a = loop[i], b = loop[(i + 1) % loop.Count];
            x += (a.Y - b.Y) * (a.Z + b.Z);
            y += (a.Z - b.Z) * (a.X + b.X);
            z += (a.X - b.X) * (a.Y + b.Y);
        }
        return new XYZ(x, y, z);
    }

    /// <summary>Triangles (index triples) of a simple loop, each turning as the loop does about the normal.</summary>
    internal static List<int[]> Triangulate(IList<XYZ> loop, XYZ normal)
    {
        var remaining = Enumerable.Range(0, loop.Count).ToList();
        var triangles = new List<int[]>();
        while (remaining.Count > 3)
        {
            var ear = Enumerable.Range(0, remaining.Count).FirstOrDefault(i => IsEar(loop, remaining, i, normal), -1);
            if (ear < 0)
                break;
            triangles.Add(new[] { remaining[(ear + remaining.Count - 1) % remaining.Count], remaining[ear], remaining[(ear + 1) % remaining.Count] });
            remaining.RemoveAt(ear);
        }
        if (remaining.Count == 3)
            triangles.Add(remaining.ToArray());
        return triangles;
    }

    private static bool IsEar(IList<XYZ> loop, List<int> remaining, int i, XYZ normal)
    {
        int n = remaining.Count;
        XYZ a = loop[remaining[(i + n - 1) % n]], b = loop[remaining[i]], c = loop[remaining[(i + 1) % n]];
        if ((b - a).CrossProduct(c - b).DotProduct(normal) <= 1e-12)
            return false;
        return remaining.Select(k => loop[k]).Where(p => p != a && p != b && p != c).All(p => !InTriangle(p, a, b, c, normal));
    }

    private static bool InTriangle(XYZ p, XYZ a, XYZ b, XYZ c, XYZ normal) =>
        (b - a).CrossProduct(p - a).DotProduct(normal) >= 0 &&
        (c - b).CrossProduct(p - b).DotProduct(normal) >= 0 &&
        (a - c).CrossProduct(p - c).DotProduct(normal) >= 0;

    /// <summary>Whether a point lies inside a closed loop, seen from above (crossing count).</summary>
    internal static bool ContainsXY(IList<XYZ> loop, XYZ p)
    {
        var inside = false;
        for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
        {
            if ((loop[i].Y > p.Y) != (loop[j].Y > p.Y) &&
                p.X < (loop[j].X - loop[i].X) * (p.Y - loop[i].Y) / (loop[j].Y - loop[i].Y) + loop[i].X)
                inside = !inside;
        }
        return inside;
    }
}
