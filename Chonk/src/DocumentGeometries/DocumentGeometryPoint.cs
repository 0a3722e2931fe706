using Rhino.Geometry;
using System;

namespace Chonk.DocumentGeometries
{
    /// <summary>
    /// Point geometry, compared as DocumentGeometryBase describes.
    /// </summary>
    public class DocumentGeometryPoint : DocumentGeometryBase
    {
        public DocumentGeometryPoint(Point3d[] descriptorPoints, Guid id) : base(descriptorPoints, id)
        {
        }
    }
}
