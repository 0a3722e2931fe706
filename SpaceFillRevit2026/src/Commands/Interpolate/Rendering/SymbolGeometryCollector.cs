/*
 * Reads a family symbol's coarse, visible geometry and returns the solids and meshes found in it
 * as two lists. A recursive walk carries an accumulated transform, so geometry inside nested
 * instances lands in the symbol's own coordinates, while nested geometry elements reuse the
 * current transform. Solids with no faces or a volume not above 1e-9 are skipped, and meshes are
 * rebuilt only when the transform is not identity.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace SpaceFillRevit2026.Commands.Interpolate.Rendering
{
    /// <summary>Flattens solids and <see cref="Mesh"/> geometry from a symbol (nested instances, placed transforms).</summary>
    public sealed class SymbolGeometryCollector
    {
        public static (List<Solid> Solids, List<Mesh> Meshes) GetSolidsAndMeshes(FamilySymbol symbol)
        {
            var solids = new List<Solid>();
            var meshes = new List<Mesh>();
            var opt = new Options
            {
                ComputeReferences = false,
                IncludeNonVisibleObjects = false,
                DetailLevel = ViewDetailLevel.Coarse
            };
            // A null geometry result yields two empty lists rather than null.
            var ge = symbol.get_Geometry(opt);
            if (ge == null)
                return (solids, meshes);

            Collect(ge, Transform.Identity, solids, meshes);
            return (solids, meshes);
        }

        /// <summary>
        /// Traverses geometry: adds Solids and Meshes, multiplies transforms.
        /// </summary>
        static void Collect(GeometryElement ge, Transform accT, List<Solid> solids, List<Mesh> meshes)
        {
            foreach (GeometryObject go in ge)
            {
                switch (go)
                {
                    case Solid s:
                        // Written as !(Volume > 1e-9) so that a NaN volume is rejected too.
                        if (s.Faces.Size <= 0 || !(s.Volume > 1e-9))
                            break;
                        // An identity transform keeps the original solid instead of creating a
                        // transformed one.
                        solids.Add(accT.IsIdentity ? s : SolidUtils.CreateTransformed(s, accT));
                        break;
                    case Mesh m:
                        meshes.Add(TransformMeshOnRead(m, accT));
                        break;
                    case GeometryInstance gi:
                        // Parent transform times instance transform: with the parent moving by
                        // (10,0,0) and the instance by (0,5,0), the instance's origin lands at
                        // (10,5,0).
                        var nested = accT.Multiply(gi.Transform);
                        var sub = gi.GetSymbolGeometry();
                        if (sub != null)
                            Collect(sub, nested, solids, meshes);
                        break;
                    case GeometryElement childElement:
                        Collect(childElement, accT, solids, meshes);
                        break;
                }
            }
        }

        /// <summary>
        /// Only allocates when needs transform.
        /// </summary>
        static Mesh TransformMeshOnRead(Mesh m, Transform t)
        {
            // Identity returns the same mesh object untouched.
            if (t.IsIdentity)
                return m;
            var b = new TessellatedShapeBuilder
            {
                Fallback = TessellatedShapeBuilderFallback.Abort,
                Target = TessellatedShapeBuilderTarget.Mesh
            };
            var pts = new List<XYZ>(m.Vertices.Count);
            for (var i = 0; i < m.Vertices.Count; i++)
                pts.Add(t.OfPoint(m.Vertices[i]));

            // Faces are added only inside an open connected face set.
            b.OpenConnectedFaceSet(false);
            // Each triangle becomes its own three-point face, with its vertices mapped through the
            // transform.
            for (var i = 0; i < m.NumTriangles; i++)
            {
                var tr = m.get_Triangle(i);
                var v0 = t.OfPoint(tr.get_Vertex(0));
                var v1 = t.OfPoint(tr.get_Vertex(1));
                var v2 = t.OfPoint(tr.get_Vertex(2));
                var face = new TessellatedFace(new List<XYZ> { v0, v1, v2 }, ElementId.InvalidElementId);
                b.AddFace(face);
            }
            b.CloseConnectedFaceSet();

            b.Build();
            foreach (var g in b.GetBuildResult().GetGeometricalObjects())
                if (g is Mesh built)
                    return built;
            // If the build result contains no mesh, the untransformed input mesh is returned.
            return m;
        }
    }
}
