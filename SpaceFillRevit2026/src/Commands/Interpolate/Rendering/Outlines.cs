using Chonk.Geometry;

namespace SpaceFillRevit2026.Commands.Interpolate.Rendering;

/// <summary>
/// Builds top-view outlines of a family type by projecting its upward-facing surfaces onto XY and
/// uniting them into CCW polygons.
/// </summary>
internal static class Outlines

{
    #region Declarations
    /// <summary>
    /// Equality comes from the default struct field comparison, so the canonical A/B order is what
    /// lets edge p-q and edge q-p count as one key.
    /// </summary>
    private struct Edge2

    {
        public readonly Pt2 A, B;
        public Edge2(XYZ p, XYZ q, double tol)
        {
            A = new Pt2(p, tol);
            B = new Pt2(q, tol);

            // Canonical ordering so shared edges reduce to the same key:
            if (B.CompareTo(A) < 0)
            {
                var t = B;
                B = A;
                A = t;
            }
        }
    }

    private struct Pt2 : IComparable<Pt2>
    {
        public readonly long Xq, Yq;
        /// <summary>
        /// Snaps coordinates to 1e-6 units, so two vertices that differ by less than about 5e-7 get
        /// the same key and shared triangle edges match; the tol argument plays no part in this.
        /// </summary>
        private const double scale = 1e6;

        public Pt2(XYZ p, double tol)
        {
            Xq = (long)Math.Round(p.X * scale);
            Yq = (long)Math.Round(p.Y * scale);
        }
        public int CompareTo(Pt2 other)
        {
            int c = Xq.CompareTo(other.Xq);
            return c != 0 ? c : Yq.CompareTo(other.Yq);
        }

        public XYZ ToXYZ()
            => new (Xq / scale, Yq / scale, 0);
    }

    #endregion Declarations
    /// <summary>
    /// An edge used by exactly one top-facing triangle lies on the outline; an edge shared by two
    /// is interior and drops out.
    /// </summary>
    private static List<List<XYZ>> GetTopOutlinesFromMesh(Mesh mesh, double upDotTol = 1.5e-2, double xyTol = 1e-6)
    {
        // Unique edges in XY, counting occurrences of shared edges
        var edgeCount = new Dictionary<Edge2, int>();

        int n = mesh.NumTriangles;
        for (int i = 0; i < n; i++)
        {
            var mt = mesh.get_Triangle(i);
            var a = mt.get_Vertex(0);
            var b = mt.get_Vertex(1);
            var c = mt.get_Vertex(2);

            // Face normal in 3D
            var nrm = (b - a).CrossProduct(c - a);
            // Degenerate triangles have no normal, and Normalize would fail on them.
            if (nrm.IsZeroLength()) continue;
            nrm = nrm.Normalize();

            // Top-facing if Z ~ +1 (within tolerance)
            if (nrm.Z < (1.0 - upDotTol)) continue; // ignore non-top triangles

            // Project to XY for outline/union ops
            var p = new XYZ(a.X, a.Y, 0.0);
            var q = new XYZ(b.X, b.Y, 0.0);
            var r = new XYZ(c.X, c.Y, 0.0);

            // Accumulate edges
            AddEdge(edgeCount, new Edge2(p, q, xyTol));
            AddEdge(edgeCount, new Edge2(q, r, xyTol));
            AddEdge(edgeCount, new Edge2(r, p, xyTol));
        }

        // Keep only boundary edges (appear once)
        var border = edgeCount
            .Where(kv => kv.Value == 1)
            .Select(kv => kv.Key)
            .ToList();

        // Walk the edges into closed loops in XY
        return ChainEdgesToLoops(border, xyTol);
    }

    private static void AddEdge(Dictionary<Edge2, int> dict, Edge2 e)
    {
        if (dict.TryGetValue(e, out int c)) dict[e] = c + 1;
        else dict[e] = 1;
    }

    /// <summary>
    /// Walks the boundary edges through point adjacency. Each edge is marked used in both
    /// directions, so every edge belongs to at most one loop.
    /// </summary>
    private static List<List<XYZ>> ChainEdgesToLoops(List<Edge2> edges, double tol)
    {
        // Build adjacency: point -> neighbors
        var adj = new Dictionary<Pt2, List<Pt2>>();
        void add(Pt2 point, Pt2 neighbor)
        {
            if (!adj.TryGetValue(point, out var list)) adj[point] = list = new List<Pt2>();
            list.Add(neighbor);
        }
        foreach (var e in edges) { add(e.A, e.B); add(e.B, e.A); }

        var loops = new List<List<XYZ>>();
        var usedEdges = new HashSet<(Pt2, Pt2)>();

        foreach (var start in adj.Keys)
        {
            // Copied so the loop runs over a fixed snapshot of the neighbours.
            foreach (var next in adj[start].ToList())
            {
                if (usedEdges.Contains((start, next))) continue;

                // Trace loop
                var loop = new List<Pt2> { start };
                var curr = start;

                while (true)
                {
                    // Next unused edge from curr
                    Pt2 nxt = default;
                    bool found = false;
                    foreach (var cand in adj[curr])
                    {
                        if (!usedEdges.Contains((curr, cand)))
                        {
                            nxt = cand;
                            found = true;
                            break;
                        }
                    }
                    // If the walk stops here, the loop stays open. It is closed further down only
                    // if it has enough points.
                    if (!found) break; // dead end (shouldn’t happen if input is clean)

                    // Mark edge used (both directions)
                    usedEdges.Add((curr, nxt));
                    usedEdges.Add((nxt, curr));
                    curr = nxt;

                    if (curr.CompareTo(loop[0]) == 0)
                    {
                        // Closed loop
                        loop.Add(curr);
                        break;
                    }
                    loop.Add(curr);
                }

                // Convert back to XYZ(0) and ensure single closed ring
                if (loop.Count >= 4)
                {
                    var ring = loop.Select(p => p.ToXYZ()).ToList();
                    // Closed loops already end on their start point. This only closes traces that
                    // stopped at a dead end.
                    if (!AlmostEqualXY(ring.First(), ring.Last())) ring.Add(ring.First());
                    loops.Add(ring);
                }
            }
        }
        return loops;
    }

    private static bool AlmostEqualXY(XYZ a, XYZ b) => (a - b).IsZeroLength();

    // --- helper: is Z up?
    private static bool IsUpwardFacing(PlanarFace pf)
        => pf.FaceNormal.Normalize().Z > 1e-3;

    /// <summary>
    /// Keeps only the loop with the largest absolute area, normally the outer boundary, so holes in
    /// the face are ignored. Returns null if no loop has at least three points.
    /// </summary>
    private static List<XYZ> GetLargestXYLoop(PlanarFace pf, Transform instanceT)
    {
        List<XYZ>? best = null;
        double bestArea = double.NegativeInfinity;

        foreach (EdgeArray loop in pf.EdgeLoops)
        {
            var pts = TessellateLoopToXY(loop, instanceT);
            if (pts.Count < 3) continue;

            double area = Math.Abs(PolyAreaXY(pts));
            if (area > bestArea) { bestArea = area; best = pts; }
        }
        return best!;
    }

    // turn a face loop into XYZ pts in XY (z=0), transformed to instance then world
    private static List<XYZ> TessellateLoopToXY(EdgeArray loop, Transform instanceT)
    {
        var outPts = new List<XYZ>();
        foreach (Edge e in loop)
        {
            IList<XYZ> pts = e.AsCurve().Tessellate(); // local geometry space of family instance
            if (pts == null || pts.Count == 0) continue;

            // transform to instance-host space
            var transformed = pts
                .Select(p => instanceT.OfPoint(p))
                .Select(p => new XYZ(p.X, p.Y, 0.0)) // project to XY
                .ToList();

            // avoid doubling the shared vertex between successive edges
            if (outPts.Count > 0 && PointsAlmostEqualXY(outPts[^1], transformed[0]))
                transformed.RemoveAt(0);

            outPts.AddRange(transformed);
        }
        // close the ring
        if (outPts.Count > 0 && !PointsAlmostEqualXY(outPts[0], outPts[^1]))
            outPts.Add(outPts[0]);
        return outPts;
    }

    private static bool PointsAlmostEqualXY(XYZ a, XYZ b) => (a - b).IsZeroLength();

    /// <summary>
    /// Shoelace formula, which expects the ring to be closed (last point equals first). Example:
    /// the unit square (0,0),(1,0),(1,1),(0,1),(0,0) gives +1 for CCW order and -1 for CW order.
    /// </summary>
    private static double PolyAreaXY(IList<XYZ> pts)
    {
        double s = 0;
        int n = pts.Count;
        for (int i = 0; i < n - 1; i++)
            s += pts[i].X * pts[i + 1].Y - pts[i + 1].X * pts[i].Y;
        return 0.5 * s;
    }

    public static List<Polygon> GetTopOutlinesForSymbol(Document doc, string familyName, string typeName)
    {
        // 1) Load symbol once
        var sym = Utils.FindFamilySymbol(doc, familyName, typeName);
        // If the type is not found, the result is no outlines rather than an error.
        if (sym == null) return new List<Polygon>();

        var (solids, meshes) = SymbolGeometryCollector.GetSolidsAndMeshes(sym);

        // We’ll collect 3D loops, then project to XY for union
        var loopsXY = new List<List<XYZ>>();

        // --- A) Analytic path: Solids
        foreach (var s in solids)
        {
            foreach (Face f in s.Faces)
            {
                if (f is not PlanarFace pf || !IsUpwardFacing(pf)) continue;

                // The geometry is taken in the symbol's own coordinates, so the identity transform
                // is used.
                var largestLoop = GetLargestXYLoop(pf, Transform.Identity);
                if (largestLoop != null && largestLoop.Count >= 3)
                    loopsXY.Add(largestLoop);
            }
        }

        // --- B) Fallback for patch-only works: Meshes
        foreach (var m in meshes)
        {
            // Build unique boundary edges for top faces, project to XY
            var fromMesh = GetTopOutlinesFromMesh(m);
            loopsXY.AddRange(fromMesh);
        }

        // --- C) Convert to Polygons and union with Clipper2 (one code path)
        var polys = new List<Polygon>();
        foreach (var ring in loopsXY)
        {
            var poly = new Polygon(ring.Select(p => new Rhino.Geometry.Point3d(p.X, p.Y, p.Z)).ToList());
            // Consistent CCW orientation lets the NonZero union add overlapping faces together
            // instead of cancelling them.
            poly.MakeCCW();
            polys.Add(poly);
        }
        for(int i = 0; i < polys.Count; i++)
        {
            polys[i].ProjectXY();
        }
        // Dedup + union with Clipper2 (dupTol in model units, e.g., 1e-9 mm^2)
        return UnionWithClipper2(polys);
    }

    #region Dependencies

    private static List<Polygon> UnionWithClipper2(List<Polygon> polys, double dupTol = 1e-9, double colTol = 1e-12)
    {
        var subj = new Clipper2Lib.PathsD();
        foreach (var p in polys)
        {
            if (p?.Points == null || p.Points.Count < 3) continue;

            // Remove consecutive duplicate endpoints (common in contour polylines)
            var pts = p.Points;
            // Clipper paths are closed implicitly, so a repeated closing point is removed. The
            // threshold is a squared distance, which means points within 1e-12 units count as the
            // same.
            if (pts.Count > 1 && pts[0].DistanceToSquared(pts[^1]) < 1e-24)
                pts = pts.Take(pts.Count - 1).ToList();

            var path = new Clipper2Lib.PathD(pts.Count);
            foreach (var pt in pts) path.Add(new Clipper2Lib.PointD(pt.X, pt.Y));
            if (path.Count >= 3) subj.Add(path);
        }
        if (subj.Count == 0) return new List<Polygon>();

        // NonZero fill merges overlapping and touching top faces into one footprint per connected
        // region.
        var solution = Clipper2Lib.Clipper.Union(subj, Clipper2Lib.FillRule.NonZero);

        // Convert back to Polygon
        var outPolys = new List<Polygon>(solution.Count);
        foreach (var sol in solution)
        {
            if (sol.Count < 3) continue;
            var pts = new List<Rhino.Geometry.Point3d>(sol.Count + 1);
            foreach (var p in sol) pts.Add(new Rhino.Geometry.Point3d(p.x, p.y, 0));
            // Clipper returns open-ended paths. The first point is appended again so the output
            // rings are closed like the inputs.
            if (!pts[0].Equals(pts[^1])) pts.Add(pts[0]);
            var poly = new Polygon(pts);
            poly.MakeCCW();
            outPolys.Add(poly);
        }
        return outPolys;
    }

    #endregion Dependencies
}
