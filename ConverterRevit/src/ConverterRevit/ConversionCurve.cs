/*
 * Converts a Revit curve into a document geometry paired with a success flag. Lines become
 * polylines through their two end points. When a family instance is given, two more points are
 * appended: one above the start point and off to the instance's facing side, and one straight
 * above the start point. Closed arcs become circles and open arcs become arcs, each described by
 * three points. Any other curve type gives an empty point geometry marked as failed, which callers
 * check with IsSuccess before using the result.
 */
using Autodesk.Revit.DB;
using Chonk;
using Chonk.DocumentGeometries;
using ConverterRevitSupport;
using Rhino.Geometry;
using Arc = Autodesk.Revit.DB.Arc;
using Curve = Autodesk.Revit.DB.Curve;
using Line = Autodesk.Revit.DB.Line;

namespace ConverterRevit;

public static class ConversionCurve
{ 
    internal static GeometryResult CreateCurveGeometry(
        Curve curve, 
        Guid id,
        FamilyInstance? instance = null,
        double zOffset = 0)
    {
        // Matching is on the exact runtime type, so curve kinds other than Line and Arc, such as
        // splines or ellipses, fall through to the failure result at the end.
        Type curveType = curve.GetType();
        
        IDocumentGeometry? newGeometry = null;
        
        if (curveType == typeof(Line))
        {
            var endPoint1 = curve.GetEndPoint(0);
            var endPoint2 = curve.GetEndPoint(1);
            List<Point3d> points = new List<Point3d>
            {
                Utils.ToRhino3dmPoint(endPoint1, zOffset),
                Utils.ToRhino3dmPoint(endPoint2, zOffset)
            };
            
            if (instance != null)
            {
                var up = new Autodesk.Revit.DB.XYZ(0, 0, 1);
                var facingFlipped = instance.FacingFlipped;

                // Facing is horizontal and perpendicular to the line: for a line running along +X,
                // X cross Z is (0,-1,0), so facing points to -Y, or to +Y when the instance is
                // facing-flipped.
                var lineDir = (endPoint2 - endPoint1).Normalize();
                var facing = lineDir.CrossProduct(up).Normalize();
                if (facingFlipped)
                    facing = facing.Negate();
                
                // Both extra points are one unit above the start point, and the first is also one
                // unit to the facing side; for an unflipped line starting at the origin along +X
                // they are (0,-1,1) and (0,0,1) before zOffset is applied.
                points.Add(Utils.ToRhino3dmPoint(endPoint1 + facing  + up, zOffset));
                points.Add(Utils.ToRhino3dmPoint(endPoint1 + up, zOffset));
            }

            newGeometry = new DocumentGeometryCurve(
                points.ToArray(),
                id,
                new GeometryType[] { GeometryType.Polyline }
            );
        }
        else if (curveType == typeof(Arc))
        {
            // A closed arc is a full circle, sent as center, start point and the point a third of
            // the way round.
            if (curve.IsClosed)
            {
                var arc = (Arc)curve;
                
                var points3 = new Autodesk.Revit.DB.XYZ[]
                {
                    arc.Center,
                    arc.GetEndPoint(0),
                    arc.Evaluate(1d / 3, true)
                };
                
                newGeometry = new DocumentGeometryCurve(
                    points3.Select(x => Utils.ToRhino3dmPoint(x, zOffset)).ToArray(),
                    id,
                    new GeometryType[] { GeometryType.Circle },
                    true
                );
            }
            else
            {
                var arc = (Arc)curve;
                
                // Open arcs are ordered start, center, end, while the circle case puts the center
                // first.
                var points3 = new Autodesk.Revit.DB.XYZ[]
                {
                    arc.GetEndPoint(0),
                    arc.Center,
                    arc.GetEndPoint(1)
                };

                newGeometry = new DocumentGeometryCurve(
                    points3.Select(x => Utils.ToRhino3dmPoint(x, zOffset)).ToArray(),
                    id,
                    new GeometryType[] { GeometryType.Arc },
                    true
                );
            }
        }
        
        // Only unsupported curve types leave newGeometry null; the empty point keeps the result
        // non-null while the false flag tells callers to discard it.
        if (newGeometry == null)
            return new GeometryResult(new DocumentGeometryPoint(Array.Empty<Point3d>(), id), false);
        
        return new GeometryResult(newGeometry, true);
    }
}
