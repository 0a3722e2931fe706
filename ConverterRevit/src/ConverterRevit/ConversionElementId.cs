/*
 * Packs a Revit element id's 64-bit value into the first eight bytes of a Guid, leaving the other
 * eight zero, and reads those same eight bytes back, so ids round-trip through Guid.
 */
namespace ConverterRevit;

public static class ConversionElementId
{
    public static Guid ToGuid(this Autodesk.Revit.DB.ElementId elementId)
    {
        var array = new byte[16];
        
        var value = BitConverter.GetBytes(elementId.Value);
        Array.Copy(value, 0, array, 0, value.Length);
        
        return new Guid(array);
    }
    
    public static Autodesk.Revit.DB.ElementId ToElementId(this Guid id)
    {
        return new Autodesk.Revit.DB.ElementId(BitConverter.ToInt64(id.ToByteArray(), 0));
    }
}
