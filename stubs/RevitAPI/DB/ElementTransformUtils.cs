// Stand-in for Revit's API (Autodesk.Revit.DB plane and element transforms): Revit can't be had
// here. Only the members the add-in calls; the moves are done for real on point-placed instances.
namespace Autodesk.Revit.DB;

public class Plane
{
    private Plane(XYZ normal, XYZ origin)
    {
        Normal = normal;
        Origin = origin;
    }

    public XYZ Normal { get; }
    public XYZ Origin { get; }

    public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new(normal.Normalize(), origin);
}

/// <summary>Turns and mirrors point-placed elements: their location and, for instances, their hand and facing.</summary>
public static class ElementTransformUtils
{
    /// <summary>Turns the element about the axis by the angle (radians, counter-clockwise seen along the axis towards its start).</summary>
    public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
    {
        var origin = axis.GetEndPoint(0);
        var direction = (axis.GetEndPoint(1) - origin).Normalize();
        XYZ Turn(XYZ v) =>
            v.Multiply(Math.Cos(angle)) + direction.CrossProduct(v).Multiply(Math.Sin(angle))
            + direction.Multiply(direction.DotProduct(v) * (1 - Math.Cos(angle)));
        Move(document.GetElement(elementId), p => origin + Turn(p - origin), Turn, false);
    }

    /// <summary>Mirrors the elements themselves about the plane; mirrored copies are not made here.</summary>
    public static void MirrorElements(Document document, ICollection<ElementId> elementsToMirror, Plane plane, bool mirrorCopies)
    {
        if (mirrorCopies)
            throw new NotSupportedException("The stand-in mirrors elements in place only.");
        XYZ Reflect(XYZ v) => v - plane.Normal.Multiply(2 * plane.Normal.DotProduct(v));
        foreach (var id in elementsToMirror)
            Move(document.GetElement(id), p => plane.Origin + Reflect(p - plane.Origin), Reflect, true);
    }

    private static void Move(Element element, Func<XYZ, XYZ> point, Func<XYZ, XYZ> vector, bool mirror)
    {
        if (element?.Location is LocationPoint location)
            element.Location = new LocationPoint(point(location.Point));
        if (element is FamilyInstance instance)
        {
            instance.HandOrientation = vector(instance.HandOrientation);
            instance.FacingOrientation = vector(instance.FacingOrientation);
            instance.Mirrored ^= mirror;
        }
    }
}
