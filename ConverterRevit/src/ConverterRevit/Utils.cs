using Autodesk.Revit.DB;
using Rhino.Geometry;

namespace ConverterRevit;

/// <summary>
/// Turns Revit points and solids into Rhino3dm points, raised by zOffset.
/// </summary>
public static class Utils
{
    public static Point3d ToRhino3dmPoint(XYZ xyz, double zOffset = 0)
    {
        return new Point3d(xyz.X, xyz.Y, xyz.Z + zOffset);
    }

    /// <summary>
    /// The solid's faces as triangles, three points per triangle.
    /// </summary>
    public static List<Point3d> SolidToTriangles(this Solid solid, double zOffset)
    {
        var points = new List<Point3d>();
        foreach (Face face in solid.Faces)
        {
            var mesh = face.Triangulate();
            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                var triangle = mesh.get_Triangle(i);
                for (int j = 0; j < 3; j++)
                    points.Add(ToRhino3dmPoint(triangle.get_Vertex(j), zOffset));
            }
        }
        return points;
    }
}
