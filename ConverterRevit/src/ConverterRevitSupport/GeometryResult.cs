/*
 * Pairs a converted geometry with a success flag; on failure the geometry is only an empty
 * placeholder and callers skip it.
 */
using Chonk.DocumentGeometries;

namespace ConverterRevitSupport;

internal class GeometryResult
{
    private readonly IDocumentGeometry geometry;
    private readonly bool success;

    internal GeometryResult(IDocumentGeometry geometry, bool success)
    {
        this.geometry = geometry;
        this.success = success;
    }

    internal IDocumentGeometry GetGeometry()
    {
        return geometry;
    }

    internal bool IsSuccess()
    {
        return success;
    }
}
