// Stand-in for Revit's API (Autodesk.Revit.DB elements and parameters): Revit can't be had here.
// Only the members the add-in calls, as plain holders a test can build.
using System.Globalization;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB;

public class ElementId : IEquatable<ElementId>
{
    public ElementId(long value)
    {
        Value = value;
    }

    public long Value { get; }

    public static ElementId InvalidElementId { get; } = new(-1);

    public bool Equals(ElementId other) => other is not null && other.Value == Value;
    public override bool Equals(object obj) => Equals(obj as ElementId);
    public override int GetHashCode() => Value.GetHashCode();
    public static bool operator ==(ElementId a, ElementId b) => a?.Equals(b) ?? b is null;
    public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
}

public class Element
{
    public Element()
    {
        Parameters = new ParameterSet(this);
    }

    /// <summary>Given by Document.Add when still invalid.</summary>
    public ElementId Id { get; set; } = ElementId.InvalidElementId;
    public string Name { get; set; } = string.Empty;
    public Document Document { get; internal set; } = null!;
    public Category Category { get; set; }
    /// <summary>
    /// Revit's Element.Location is read-only. It is settable here, and ElementTransformUtils in
    /// these stubs replaces it with a new LocationPoint.
    /// </summary>
    public Location Location { get; set; }

    /// <summary>The level the element stands on; invalid when it has none.</summary>
    public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
    public ParameterSet Parameters { get; }

    /// <summary>The element's geometry, which get_Geometry hands out.</summary>
    public GeometryElement GeometryElement { get; set; }

    /// <summary>
    /// The options are ignored: the same GeometryElement comes back for any detail level or
    /// setting, whereas Revit builds the geometry according to the Options passed.
    /// </summary>
    public GeometryElement get_Geometry(Options options) => GeometryElement;

    public Parameter get_Parameter(BuiltInParameter parameter) =>
        Parameters.FirstOrDefault(p => p.Id.Value == (long)parameter);

    public virtual ElementId GetTypeId() => ElementId.InvalidElementId;
}

public class ElementType : Element
{
}

public enum BuiltInCategory
{
    OST_Furniture,
    OST_FurnitureSystems,
    OST_Casework,
    OST_PlumbingFixtures,
    OST_SpecialityEquipment,
    OST_Rooms,
    OST_Floors,
    OST_RoomSeparationLines,
}

public class Category
{
    /// <summary>
    /// Revit's Category has no public constructor and is looked up from the document. Here a test
    /// builds one straight from the enum value.
    /// </summary>
    public Category(BuiltInCategory builtInCategory)
    {
        BuiltInCategory = builtInCategory;
    }

    public BuiltInCategory BuiltInCategory { get; }
}

public enum BuiltInParameter
{
    ROOM_NAME = -2,
}

public enum StorageType
{
    None,
    Integer,
    Double,
    String,
    ElementId,
}

public class ForgeTypeId : IEquatable<ForgeTypeId>
{
    public ForgeTypeId(string typeId)
    {
        TypeId = typeId;
    }

    public string TypeId { get; }

    public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
    public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
    public override int GetHashCode() => TypeId.GetHashCode();
    public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a?.Equals(b) ?? b is null;
    public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
}

public static class SpecTypeId
{
    public static ForgeTypeId Length { get; } = new("spec:length");
    public static ForgeTypeId Area { get; } = new("spec:area");
    public static ForgeTypeId Volume { get; } = new("spec:volume");
    public static ForgeTypeId Angle { get; } = new("spec:angle");
}

public static class UnitTypeId
{
    public static ForgeTypeId Feet { get; } = new("unit:feet");
    public static ForgeTypeId Millimeters { get; } = new("unit:millimeters");
    public static ForgeTypeId SquareMeters { get; } = new("unit:squareMeters");
    public static ForgeTypeId CubicMeters { get; } = new("unit:cubicMeters");
    public static ForgeTypeId Degrees { get; } = new("unit:degrees");
}

/// <summary>Internal units are feet, square feet, cubic feet and radians.</summary>
public static class UnitUtils
{
    private static readonly Dictionary<ForgeTypeId, double> factors = new()
    {
        [UnitTypeId.Feet] = 1,
        [UnitTypeId.Millimeters] = 304.8,
        [UnitTypeId.SquareMeters] = 0.3048 * 0.3048,
        [UnitTypeId.CubicMeters] = 0.3048 * 0.3048 * 0.3048,
        [UnitTypeId.Degrees] = 180 / Math.PI,
    };

    /// <summary>
    /// Only the five units in the table are known. Any other ForgeTypeId throws
    /// KeyNotFoundException, whereas Revit converts every unit. For example, 10 internal feet with
    /// Millimeters gives 10 * 304.8 = 3048.
    /// </summary>
    public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value * factors[unit];
}

public class Definition
{
    private readonly ForgeTypeId dataType;

    public Definition(string name, ForgeTypeId dataType = null)
    {
        Name = name;
        this.dataType = dataType ?? new ForgeTypeId(string.Empty);
    }

    public string Name { get; }

    public ForgeTypeId GetDataType() => dataType;
}

/// <summary>A value of an element; its storage type follows the value given (string, int, double, ElementId).</summary>
public class Parameter
{
    private readonly object value;

    public Parameter(Definition definition, object value, BuiltInParameter? builtInParameter = null)
    {
        Definition = definition;
        this.value = value;
        Id = builtInParameter is { } b ? new ElementId((long)b) : ElementId.InvalidElementId;
        StorageType = value switch
        {
            string => StorageType.String,
            int => StorageType.Integer,
            double => StorageType.Double,
            ElementId => StorageType.ElementId,
            _ => StorageType.None,
        };
    }

    public Definition Definition { get; }
    public ElementId Id { get; set; }
    public Element Element { get; internal set; } = null!;
    public StorageType StorageType { get; }
    public bool HasValue => value != null;

    public string AsString() => value as string;
    public int AsInteger() => value is int i ? i : 0;
    public double AsDouble() => value is double d ? d : 0;
    public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
    /// <summary>
    /// Gives the raw stored value as invariant-culture text with no unit formatting: a length stays
    /// in feet and an ElementId shows its number. Revit formats the value for display, for example
    /// in the document's length units.
    /// </summary>
    public string AsValueString() => Convert.ToString(value, CultureInfo.InvariantCulture);
}

public class ParameterSet : IEnumerable<Parameter>
{
    private readonly Element owner;
    private readonly List<Parameter> parameters = new();

    internal ParameterSet(Element owner)
    {
        this.owner = owner;
    }

    public void Add(Parameter parameter)
    {
        parameter.Element = owner;
        parameters.Add(parameter);
    }

    public IEnumerator<Parameter> GetEnumerator() => parameters.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Location
{
}

public class LocationPoint : Location
{
    public LocationPoint(XYZ point)
    {
        Point = point;
    }

    public XYZ Point { get; }
}

public class LocationCurve : Location
{
    public LocationCurve(Curve curve)
    {
        Curve = curve;
    }

    public Curve Curve { get; }
}

public enum FamilyPlacementType
{
    OneLevelBased,
    CurveBased,
    Adaptive,
}

public class Family : Element
{
    public FamilyPlacementType FamilyPlacementType { get; set; }
    public bool IsInPlace { get; set; }

    /// <summary>The file the family was loaded from; empty when it has none. Document.EditFamily opens it.</summary>
    public string PathName { get; set; } = string.Empty;
}

public class FamilySymbol : ElementType
{
    public FamilySymbol(Family family, string name)
    {
        Family = family;
        Name = name;
    }

    public Family Family { get; set; }
    public string FamilyName => Family?.Name ?? string.Empty;

    /// <summary>Whether the type may be placed; Activate makes it so.</summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// Only sets the flag. Revit's Activate needs an open transaction and regenerates the document,
    /// and neither happens here.
    /// </summary>
    public void Activate() => IsActive = true;
}

public class FamilyInstance : Element
{
    public FamilyInstance(FamilySymbol symbol)
    {
        Symbol = symbol;
    }

    public FamilySymbol Symbol { get; set; }
    public XYZ HandOrientation { get; set; } = new(1, 0, 0);
    public XYZ FacingOrientation { get; set; } = new(0, 1, 0);
    public bool FacingFlipped { get; set; }
    public bool Mirrored { get; set; }
    public Element SuperComponent { get; set; }
    public Element Host { get; set; }
    public Room ToRoom { get; set; }
    public Room FromRoom { get; set; }

    /// <summary>The placed room of the document that holds the instance's location point.</summary>
    public Room Room => Location is LocationPoint point ? Document?.GetRoomAtPoint(point.Point) : null;

    public override ElementId GetTypeId() => Symbol.Id;
}

public class Level : Element
{
    public double Elevation { get; set; }
}

public class Floor : Element
{
}

public class ModelLine : Element
{
    public Curve GeometryCurve { get; set; }
}

public class View : Element
{
    private readonly Dictionary<ElementId, OverrideGraphicSettings> overrides = new();

    public bool IsTemplate { get; set; }
    public bool CanBePrinted { get; set; } = true;

    /// <summary>The level a plan view shows; null for a view of no level.</summary>
    public Level GenLevel { get; set; }

    /// <summary>
    /// Only stores the settings, replacing any earlier ones for the element, and nothing reads them
    /// back. No transaction is needed, whereas Revit applies the overrides to the view and throws
    /// outside a transaction.
    /// </summary>
    public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings settings) => overrides[elementId] = settings;
}

public class OverrideGraphicSettings
{
    public Color ProjectionLineColor { get; private set; }
    public int ProjectionLineWeight { get; private set; }
    public int SurfaceTransparency { get; private set; }

    public void SetProjectionLineColor(Color color) => ProjectionLineColor = color;
    public void SetProjectionLineWeight(int weight) => ProjectionLineWeight = weight;
    /// <summary>
    /// Any value is kept, whereas Revit accepts only 0 to 100 and throws otherwise. Revit's setters
    /// also return the settings object for chaining, but these return nothing.
    /// </summary>
    public void SetSurfaceTransparency(int transparency) => SurfaceTransparency = transparency;
}

public class Color
{
    public Color(byte red, byte green, byte blue)
    {
        Red = red;
        Green = green;
        Blue = blue;
    }

    public byte Red { get; }
    public byte Green { get; }
    public byte Blue { get; }
}

/// <summary>The elements a command was run on.</summary>
public class ElementSet : List<Element>
{
}
