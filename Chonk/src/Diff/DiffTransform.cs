/*
 * Records one source-to-target ID pairing together with the transform that relates them.
 */
using Rhino.Geometry;
using System;

namespace Chonk.Diff
{
    public class DiffTransform
    {
        public Guid Source { get; set; }
        public Guid Target { get; set; }

        public Transform Transform { get; set; }

        public DiffTransform(Guid source, Guid target, Transform transform)
        {
            Source = source;
            Target = target;
            Transform = transform;
        }
    }
}
