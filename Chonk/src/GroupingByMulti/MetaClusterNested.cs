/*
 * Labels each group of document geometries with an integer so that groups describing the same
 * shape share a label. Create first partitions groups cheaply by how many geometries have each
 * descriptor point count, then splits every multi-member partition by running MetaCluster on pairs
 * and keeping pairs where exactly one full instance is found. Labels are handed out consecutively
 * from 0 in the order partitions and subgroups are produced.
 */
using System.Collections.Generic;
using System.Linq;
using Chonk.DocumentGeometries;
using Utils;

namespace Chonk.GroupingByMulti;

public class MetaClusterNested
{
    private IDocumentGeometry[][] documentGeometries;

    public MetaClusterNested(IDocumentGeometry[][] documentGeometries)
    {
        this.documentGeometries = documentGeometries;
    }

    public int[] Create()
    {
        int[] assignments = new int[documentGeometries.Length];
        int index = 0;
        List<List<int>> independentClusters = GetIndependentGroups();
        for (int i = 0; i < independentClusters.Count; i++)
        {
            var cluster = independentClusters[i];

            // 0 Outer loop don't match others and is unique
            if (cluster.Count == 1)
            {
                assignments[cluster[0]] = index;
                index++;
            }
            else // All other loops
            {
                //select all groups of the cluster
                List<IDocumentGeometry[]> group = documentGeometries.SelectByIndexes(cluster).ToList();

                // Search all subGroups 
                // in [1,6,4,1] case subgroups would be [1,1] index [0,3] and [6,4] index[1,2]
                foreach (List<int> subGroup in GetIndependentGroups(group))
                {
                    // for each index of cluster assign a number
                    foreach (int n in subGroup)
                    {
                        // n indexes the reduced group list, which follows the order of cluster, so
                        // cluster[n] maps it back to the original position.
                        assignments[cluster[n]] = index;
                    }

                    index++;
                }
            }
        }

        return assignments;

    }

    /// <summary>
    /// Get a arrays of collections that are compatible
    /// </summary>
    /// <returns>Array of lists that you need to match with the original array</returns>
    private List<List<int>> GetIndependentGroups(List<IDocumentGeometry[]> documentGeometries)
    {
        // Greedy: each unassigned group i seeds a subgroup and collects every later unassigned j
        // that matches i itself; j is never compared with the other members.
        List<List<int>> independentGroups = new List<List<int>>();

        for (int i = 0; i < documentGeometries.Count; i++)
        {


            if (!independentGroups.Any(v => v.Contains(i)))
            {
                List<int> indexes = new List<int> { i };

                for (int j = i + 1; j < documentGeometries.Count; j++)
                {
                    if (!independentGroups.Any(v => v.Contains(j)))
                    {

                        // Uses i's geometries as the input and searches the concatenation of i and
                        // j; exactly one instance means j's geometries form one full copy of i's.
                        MetaCluster metaCluster = new MetaCluster(new Chonk.GroupingByDescriptor.ClusterByDescriptorCreator(Common.ConcatenateArrays(documentGeometries[i], documentGeometries[j]), documentGeometries[i].Select(v => v.Id)));
                        var instances = metaCluster.Create();
                        if (instances.Count == 1)
                        {
                            indexes.Add(j);
                        }
                    }
                }

                independentGroups.Add(indexes);
            }

        }

        return independentGroups;
    }


    /// <summary>
    /// Index in the original array and lists of compatible combinations
    /// </summary>
    private List<List<int>> GetIndependentGroups()
    {
        // Per group, a histogram from descriptor point count to number of geometries, e.g. three
        // 4-point geometries and one 2-point geometry give {4:3, 2:1}.
        Dictionary<int, int>[] arrayToCountEachDescriptorCount = new Dictionary<int, int>[documentGeometries.Length];
        for (int i = 0; i < documentGeometries.Length; i++)
        {
            var currentGeometriesIndependingOfInstances = new Dictionary<int, int>(); 
            for (int j = 0; j < documentGeometries[i].Length; j++)
            {
                var g = documentGeometries[i][j];

                if (currentGeometriesIndependingOfInstances.ContainsKey(g.DescriptorPoints.Length))
                    currentGeometriesIndependingOfInstances[g.DescriptorPoints.Length]++;
                else
                    currentGeometriesIndependingOfInstances.Add(g.DescriptorPoints.Length, 1);
            }

            arrayToCountEachDescriptorCount[i] = currentGeometriesIndependingOfInstances;
        }

        // Same greedy seeding as the overload, but groups join when their histograms are equal, a
        // cheaper test that any full match must also pass.
        List<List<int>> indexGroup = new List<List<int>>();

        for (int i = 0; i < documentGeometries.Length; i++)
        {

            if (!indexGroup.SelectMany(v => v).Contains(i))
            {
                var lastDescriptors = arrayToCountEachDescriptorCount[i];
        
                List<int> arrayIndex = new List<int> { i };
                for (int j = i + 1; j < documentGeometries.Length; j++)
                {

                    if (!indexGroup.SelectMany(v => v).Contains(j))
                    {
                        Dictionary<int, int> currentCount = arrayToCountEachDescriptorCount[j];
                        if (EqualsDictionaries(lastDescriptors, currentCount))
                        {
                            arrayIndex.Add(j);
                        }
                    }
                }

                indexGroup.Add(arrayIndex);
            }
        }

        return indexGroup;
    }

    /// <summary>
    /// Equal sizes plus every key of last found in current with the same count means both hold the
    /// same entries.
    /// </summary>
    private bool EqualsDictionaries(Dictionary<int, int> last, Dictionary<int, int> current)
    {
        if (last.Count != current.Count) return false;

        foreach (var keyPair in last)
        {
            if(!current.TryGetValue(keyPair.Key, out int value) || value != keyPair.Value)
            {
                return false;
            }
        }

        return true;

    }
}
