/*
 * Holds one matched instance: geometry indexes in input-position order and a mirror flag left null
 * when it was never decided; the list is kept by reference.
 */
using System.Collections.Generic;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Rhino.Geometry;
using Utils;

namespace Chonk.GroupingByMulti;

public class Cluster
{
    private readonly List<int> indexes;
    private readonly bool? mirror;
    public List<int> Indexes => indexes;
    public bool? Mirror => mirror;

    public Cluster(List<int> indexes, bool? mirror)
    {
        this.indexes = indexes;
        this.mirror = mirror;
    }
}
