using Rhino.Geometry;
using System;

namespace Chonk.DocumentGeometries
{
    /// <summary>
    /// Mesh geometry given by its vertices, compared as DocumentGeometryBase describes.
    /// </summary>
    public class DocumentGeometryMesh : DocumentGeometryBase
    {
        public DocumentGeometryMesh(Point3d[] descriptorPoints, Guid id) : base(descriptorPoints, id)
        {
        }
    }
}
