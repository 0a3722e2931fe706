/*
 * Fixed numeric codes for geometry kinds, with Unknown last.
 */
namespace Chonk
{
    public enum GeometryType
    {
        Polyline=0,
        Circle=1,
        Ellipse=2,
        Arc=3,
        Nurbs=4,
        Block=5,
        Hatch=6,
        Mesh=7,
        Unknown=8

    }
}
