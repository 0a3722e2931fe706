using Rhino.Geometry;
using System;
using System.Linq;

namespace Chonk.DocumentGeometries
{
    /// <summary>
    /// Curve geometry given by its points; curves match only curves of the same geometry types and
    /// closed flag.
    /// </summary>
    public class DocumentGeometryCurve : DocumentGeometryBase
    {
        public GeometryType[] GeometryTypes { get; }
        public bool Closed { get; }

        public DocumentGeometryCurve(Point3d[] descriptorPoints, Guid id, GeometryType[] geometryTypes, bool closed = false) : base(descriptorPoints, id)
        {
            GeometryTypes = geometryTypes;
            Closed = closed;
        }


        protected override bool SameProperties(DocumentGeometryBase other)
        {
            var curve = (DocumentGeometryCurve) other;
            return Closed == curve.Closed && GeometryTypes.SequenceEqual(curve.GeometryTypes);
        }
    }
}
