/*
 * Converts a model line's geometry curve with the shared curve converter, passing no family
 * instance so that straight lines stay two-point polylines. It returns null when the curve is
 * missing or its type is unsupported.
 */
using Autodesk.Revit.DB;
using Chonk.DocumentGeometries;

namespace ConverterRevit;

public class ConversionRoomSeparationCurve
{
    public static IDocumentGeometry? DocumentGeometry(
        ModelLine modelLine,
        double zOffset = 0)
    {
        var id = ConversionElementId.ToGuid(modelLine.Id);
        var curve = modelLine.GeometryCurve;
        if (curve != null)
        {
            var converted = ConversionCurve.CreateCurveGeometry(curve, id, null, zOffset);
            if (converted.IsSuccess())
            {
                return converted.GetGeometry();
            }
        }

        return null;
    }
}
