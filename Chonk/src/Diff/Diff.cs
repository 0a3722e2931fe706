/*
 * Holds the result of comparing two geometry sets. It keeps ID lists for unchanged, removed and
 * added items, two counters, and source-to-target transform records sorted into kinds. Two queries
 * read these lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Chonk.Diff
{
    public class Diff
    {
        public List<Guid> UnChanged { get; set; } = new List<Guid>();
        public List<Guid> Removed { get; set; } = new List<Guid>();
        public List<Guid> Added { get; set; } = new List<Guid>();

        public int UnCheckedInExternal { get; set; }
        public int UnCheckedInCurrent { get; set; }

        public List<DiffTransform> Changed { get; set; } = new List<DiffTransform>();

        public List<DiffTransform> IsometricallyTransformed { get; set; } = new ();
        public List<DiffTransform> UniformlyScaledTransformed { get; set; } = new ();
        public List<DiffTransform> InferredIsometricallyTransformed { get; set; } = new ();
        public List<DiffTransform> InferredUniformlyScaledTransformed { get; set; } = new ();

        /// <summary>
        /// True when any list other than UnChanged has an entry. A Changed record counts even when
        /// its transform is the identity.
        /// </summary>
        public bool ContainsChange()
        {
            return Removed.Any() || Added.Any() || IsometricallyTransformed.Any() || Changed.Any() || InferredIsometricallyTransformed.Any() || UniformlyScaledTransformed.Any() || InferredUniformlyScaledTransformed.Any();
        }

        /// <summary>
        /// Any entry in the four transform kinds settles it. Otherwise only Changed records with a
        /// non-identity transform count. So a Diff holding only identity Changed records is a
        /// change but not a transform.
        /// </summary>
        public bool ContainsTransform()
        {
            if (IsometricallyTransformed.Any() || UniformlyScaledTransformed.Any() || InferredIsometricallyTransformed.Any() || InferredUniformlyScaledTransformed.Any())
            {
                return true;
            }

            return Changed.Any(x => !x.Transform.IsIdentity);
        }
    }
}
