/*
 * View-model row describing one room cluster for display, with summary text and counts beside the
 * underlying cluster and its polygons.
 */
using Chonk.Geometry;
using SpaceFill.Search;
using System.Collections.Generic;

namespace SpaceFillUI
{
    public class ClusterViewModel
    {
        public string ClusterName { get; set; } = "";
        public string FurnitureTypes { get; set; } = "";
        public int VariationCount { get; set; }
        public int TotalOccurrence { get; set; }
        public RoomCluster Cluster { get; set; }
        /// <summary>
        /// May stay null.
        /// </summary>
        public List<Polygon> InterpolationPolygons { get; set; }
    }
}
