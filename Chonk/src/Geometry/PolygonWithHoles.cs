using System.Collections.Generic;

namespace Chonk.Geometry
{
    /// <summary>
    /// An outer polygon and the polygons cut out of it.
    /// </summary>
    public class PolygonWithHoles
    {
        public Polygon Outer { get; set; }
        public List<Polygon> Holes { get; set; }

        public PolygonWithHoles(Polygon outer, List<Polygon> holes)
        {
            Outer = outer;
            Holes = holes;
        }
    }
}
