using Chonk.GroupingByDescriptor;
using Chonk.Matching;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Chonk.DocumentGeometries
{
    /// <summary>
    /// Geometry compared through a descriptor built once from its descriptor points in the
    /// constructor.
    /// </summary>
    public abstract class DocumentGeometryBase : IDocumentGeometry
    {
        private readonly Descriptor descriptor;

        public Point3d[] DescriptorPoints { get; }
        public Guid Id { get; }
        public bool External { get; set; }
        /// <summary>
        /// Key/value data of the source element; geometries with data match only geometries with
        /// the same data.
        /// </summary>
        public Dictionary<string, string>? Data { get; set; }


        protected DocumentGeometryBase(Point3d[] descriptorPoints, Guid id)
        {
            DescriptorPoints = descriptorPoints;
            Id = id;
            descriptor = PointDescriptors.CreateDescriptor(descriptorPoints);
        }


        public Match EqualsIsometrically(IDocumentGeometry other)
        {
            return Compare(other, (a, b) => a.MatchValues(b, Globals.absoluteTolerance));
        }


        public Match EqualsUniformlyScaled(IDocumentGeometry other)
        {
            return Compare(other, (a, b) => a.MatchScaled(b));
        }


        /// <summary>
        /// What a kind of geometry holds besides its points and data; equal unless a kind says
        /// otherwise. Called with a geometry of the same runtime type.
        /// </summary>
        protected virtual bool SameProperties(DocumentGeometryBase other)
        {
            return true;
        }


        /// <summary>
        /// Cheap checks first: a different point count or runtime type is never a match. Data must
        /// agree by SameData when both sides have it, and must be null on both sides otherwise.
        /// </summary>
        private Match Compare(IDocumentGeometry other, Func<Descriptor, Descriptor, Match> matcher)
        {
            if (DescriptorPoints.Length != other.DescriptorPoints.Length)
            {
                return new Match();
            }

            if (other.GetType() != GetType())
            {
                return new Match();
            }

            var geometry = (DocumentGeometryBase) other;

            if (Data != null && geometry.Data != null)
            {
                if (!SameData(Data, geometry.Data))
                {
                    return new Match();
                }
            }
            else if (Data != geometry.Data)
            {
                return new Match();
            }

            if (!SameProperties(geometry))
            {
                return new Match();
            }

            return matcher(descriptor, geometry.descriptor);
        }


        /// <summary>
        /// True when both hold the same keys with the same values.
        /// </summary>
        protected static bool SameData(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            foreach (var pair in a)
            {
                if (!b.TryGetValue(pair.Key, out var value) || value != pair.Value)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
