using Rhino.Geometry;
using System;

namespace Chonk.DocumentGeometries
{
    /// <summary>
    /// A placed block, given by its frame points; instances match only instances of the same name.
    /// </summary>
    public class DocumentGeometryBlockInstance : DocumentGeometryBase
    {
        public string Name { get; }

        public DocumentGeometryBlockInstance(Point3d[] descriptorPoints, Guid id, string name) : base(descriptorPoints, id)
        {
            Name = name;
        }


        protected override bool SameProperties(DocumentGeometryBase other)
        {
            return Name == ((DocumentGeometryBlockInstance) other).Name;
        }
    }
}
