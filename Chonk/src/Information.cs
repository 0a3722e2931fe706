/*
 * Holds one constant text that explains in plain words how clustering compares distances between
 * geometry points against an epsilon.
 */
namespace Chonk
{
    public static class Information
    {
        public const string AllInformation =
            "Clustering is done through finding the distance between points of a certain geometry, and another one.\n" +
            " When the distances are larger than a set epsilon, no clusters are found. \n" + "\t for Meshes, we get the points.\n"
            + "\t for Curves, we get the points and the curve types.\n";
    }
}
