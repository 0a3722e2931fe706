/*
 * Builds one triangle mesh for a floor. It takes each solid in the floor's default-option geometry
 * and appends that solid's triangles, shifted by zOffset, to a single flat point list keyed by the
 * floor's id. Geometry objects that are not solids are skipped.
 */
using Autodesk.Revit.DB;
using Chonk.DocumentGeometries;

namespace ConverterRevit
{
    public static class ConversionFloor
    {
        public static IDocumentGeometry DocumentGeometry(Floor floor, double zOffset = 0)
        {
            var geometryElement = floor.get_Geometry(new Autodesk.Revit.DB.Options());

            var triangles = new List<Rhino.Geometry.Point3d>();
            
            foreach (var geometryObject in geometryElement)
            {
                var solid = geometryObject as Autodesk.Revit.DB.Solid;
                if (solid != null)
                {
                    triangles.AddRange(solid.SolidToTriangles(zOffset));
                }
            }
            
            var id = ConversionElementId.ToGuid(floor.Id);
            
            return new DocumentGeometryMesh(triangles.ToArray(), id);
        }
    }
}
