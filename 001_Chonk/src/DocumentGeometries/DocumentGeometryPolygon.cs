using Chonk.GroupingByDescriptor;
using Chonk.Matching;
using Rhino.Geometry;
using System;

namespace Chonk.DocumentGeometries
{
    /// <summary>
    /// Polygon geometry compared through a descriptor built once from its descriptor points in the
    /// constructor.
    /// </summary>
    public class DocumentGeometryPolygon : DocumentGeometryBase
    {
        private readonly Descriptor2 descriptor;


        public DocumentGeometryPolygon(Point3d[] descriptorPoints, Guid id) : base(descriptorPoints, id)
        {
            descriptor = PointDescriptors.CreateDescriptor(descriptorPoints);
        }


        public override Match EqualsIsometrically(IDocumentGeometry other)
        {
            return Compare(other, (a, b) => a.MatchValues(b));
        }


        public override Match EqualsUniformlyScaled(IDocumentGeometry other)
        {
            return Compare(other, (a, b) => a.MatchScaled(b));
        }


        /// <summary>
        /// Cheap checks first: a different point count or runtime type is never a match. Data must
        /// agree by ml when both sides have it, and must be null on both sides otherwise.
        /// </summary>
        private Match Compare(IDocumentGeometry other, Func<Descriptor2, Descriptor2, Match> matcher)
        {
            if (DescriptorPoints.Length != other.DescriptorPoints.Length)
            {
                return new Match();
            }

            if (other.GetType() != GetType())
            {
                return new Match();
            }

            var polygon = (DocumentGeometryPolygon) other;

            if (Data != null && polygon.Data != null)
            {
                if (!ml(Data, polygon.Data))
                {
                    return new Match();
                }
            }
            else if ((object) Data != (object) polygon.Data)
            {
                return new Match();
            }

            return matcher(descriptor, polygon.descriptor);
        }
    }
}
