/*
 * Describes a document geometry by its descriptor points and identity, and lets it be compared
 * with another for isometric or uniformly scaled equality.
 */
using System;
using Chonk.GroupingByDescriptor;
using Rhino.Geometry;

namespace Chonk.DocumentGeometries
{
    public interface IDocumentGeometry
    {
        Point3d[] DescriptorPoints { get; }
        Guid Id { get; }
        bool External { get; set; }

        Match EqualsIsometrically(IDocumentGeometry other);
        Match EqualsUniformlyScaled(IDocumentGeometry other);
    }
}
