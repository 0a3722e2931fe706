/*
 * Turns a Revit family instance into a document geometry, choosing the form by how the instance is
 * located. A point-located instance becomes a block instance named family, then "::::", then type,
 * placed by four points: the location itself and the location offset by the hand direction, the
 * facing direction and their cross product. A curve-located instance goes through the curve
 * converter with the instance passed in, so its polyline carries the facing points, and then gets
 * its family and type names attached as data. DocumentGeometryNameToFamilyId splits a block name
 * back into family and type.
 */
using Autodesk.Revit.DB;
using Chonk.DocumentGeometries;
using ConverterRevitSupport;
using Rhino.Geometry;

namespace ConverterRevit;

public static class ConversionFamilyInstance
{
    public const string familySymbolInstanceSplitString = "::::";
    public static IDocumentGeometry? DocumentGeometry(
        FamilyInstance instance, 
        double zOffset = 0)
    {
        if ((instance.Location as LocationPoint) is { } locationPoint)
        {
            var location = locationPoint.Point;

            var handOrientation = instance.HandOrientation.Normalize();
            var facingOrientation = instance.FacingOrientation.Normalize();
            
            // Third axis is hand cross facing; with hand +X and facing +Y it is +Z.
            var normalOfXZPlane = handOrientation.CrossProduct(facingOrientation).Normalize();
            
            var mirrored = IsDescendentOfMirroredFamilyInstance(instance);

            // Only Z is negated, so an instance with hand +X and facing +Y whose outermost parent
            // is mirrored gets a third axis of -Z instead of +Z.
            if (mirrored)
            {
                normalOfXZPlane = new Autodesk.Revit.DB.XYZ(normalOfXZPlane.X, normalOfXZPlane.Y, normalOfXZPlane.Z * -1);
            }

            var location3dm = Utils.ToRhino3dmPoint(location, zOffset);
            var basePlanePoint = Utils.ToRhino3dmPoint(location + handOrientation, zOffset);
            var normalPlanePoint = Utils.ToRhino3dmPoint(location + facingOrientation, zOffset);
            var normalOfXZPlanePoint = Utils.ToRhino3dmPoint(location + normalOfXZPlane, zOffset);
            
            // The order is location, then the hand, facing and third-axis points, each one unit
            // away from the location.
            var points = new Point3d[] { location3dm, basePlanePoint, normalPlanePoint, normalOfXZPlanePoint };

            var name = GetFamilyName(instance);
            var id = ConversionElementId.ToGuid(instance.Id);
            
            return new DocumentGeometryBlockInstance(points, id, name);
        }

        if ((instance.Location as LocationCurve) is { } locationCurve && locationCurve.Curve is not null)
        {
            var converted = ConversionCurve.CreateCurveGeometry(locationCurve.Curve, ConversionElementId.ToGuid(instance.Id), instance, zOffset);

            if (!converted.IsSuccess())
                return null;

            // The cast assumes the curve converter returned a DocumentGeometryBase subtype;
            // assigning Data replaces the whole dictionary rather than merging into it.
            var docGeometry = (DocumentGeometryBase)converted.GetGeometry();

            docGeometry.Data = new Dictionary<string, string>()
            {
                ["Family Name"] = instance.Symbol.FamilyName,
                ["Type Name"] = instance.Symbol.Name
            };
        
            return docGeometry;
        }
        
        // Instances with no location, or with a location curve whose Curve is null, produce no
        // geometry.
        return null;
    }
    
    private static string GetFamilyName(FamilyInstance instance)
    {
        return $"{instance.Symbol.FamilyName}{familySymbolInstanceSplitString}{instance.Symbol.Name}";
    }

    // Mirrored state of the topmost instance in the component hierarchy
    private static bool IsDescendentOfMirroredFamilyInstance(
        FamilyInstance? super)
    {
        if (super == null)
            return false;

        var outermost = super;

        // Follows SuperComponent links upward until the parent is not a family instance; an
        // instance with no parent is its own outermost.
        while (outermost.SuperComponent is FamilyInstance superFI)
            outermost = superFI;

        return outermost.Mirrored;
    }

    public static Tuple<string, string> DocumentGeometryNameToFamilyId(string name)
    {
        // A name without the separator gives the whole name as family and an empty type name; text
        // after a second separator is dropped.
        string[] parts = name.Split(familySymbolInstanceSplitString, StringSplitOptions.None);
      
        string familyName = parts[0];
        string typeName = parts.Length > 1 ? parts[1] : "";
        
        return new Tuple<string, string>(familyName, typeName);
    }
}
