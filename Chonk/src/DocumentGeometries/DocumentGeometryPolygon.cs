using Rhino.Geometry;
using System;

namespace Chonk.DocumentGeometries
{
    /// <summary>
    /// Polygon geometry, compared as DocumentGeometryBase describes.
    /// </summary>
    public class DocumentGeometryPolygon : DocumentGeometryBase
    {
        public DocumentGeometryPolygon(Point3d[] descriptorPoints, Guid id) : base(descriptorPoints, id)
        {
        }
    }
}
