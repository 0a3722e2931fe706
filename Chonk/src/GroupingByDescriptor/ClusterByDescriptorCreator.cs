/*
 * Sorts document geometries into clusters of isometrically equal shapes, comparing each newcomer
 * only with a cluster's first member. Indexes are taken one at a time in the given order and the
 * first matching cluster wins, so results depend on that order; a geometry matching none starts a
 * new cluster. The geometries-then-ids constructor also lets every other document geometry join an
 * existing cluster it matches, then reorders the input indexes cluster by cluster. The
 * ids-then-geometries constructor only clusters the input, and the geometries-only one clusters
 * every document geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chonk.DocumentGeometries;
using Chonk.Matching;
using Utils;

namespace Chonk.GroupingByDescriptor
{
    public class ClusterByDescriptorCreator
    {
        public Input Input { get; set; }
        /// <summary>
        /// List positions are the cluster indexes used by ClusterMatch and MapToClusterIndexes, so
        /// clusters are only ever appended.
        /// </summary>
        public List<ClusterByDescriptor> ClustersByDescriptor { get; private set; } = new List<ClusterByDescriptor>();

        public ClusterByDescriptorCreator(
            IDocumentGeometry[] geometriesDocument,
            IEnumerable<Guid> ids
        )
        {
            // Order matters: CreateClusters needs the clusters built by Init, and the reordering
            // needs all members placed.
            Init(ids, geometriesDocument);
            CreateClusters();

            AddNonClusteredItems();
        }

        public ClusterByDescriptorCreator(
            IEnumerable<Guid> ids,
            IDocumentGeometry[] geometriesDocument
        )
        {
            Init(ids, geometriesDocument);
        }


        public ClusterByDescriptorCreator(
            IDocumentGeometry[] geometriesDocument
        )
        {
            Input = InputFactory.CreateInput(geometriesDocument);
            var indexes = Common.RangeArrayFromCount(Input.GeometriesDocument.Length);
            AnalyzeIndexes(indexes);
        }

        private void Init(IEnumerable<Guid> ids, IDocumentGeometry[] geometriesDocument)
        {
            Input = InputFactory.CreateInput(geometriesDocument, ids);
            AnalyzeIndexes(Input.InputGeometryIndexes);
        }

        /// <summary>
        /// Lazily maps each geometry index to the position of the cluster holding it; a result of
        /// -1 is skipped, so the output can be shorter than the input. The cluster sets are built
        /// when enumeration starts.
        /// </summary>
        internal IEnumerable<int> MapToClusterIndexes(IEnumerable<int> indexes)
        {

            var clusterGeometryIndexes = ClustersByDescriptor
                .Select(a => a.GeometryIndexes())
                .ToArray();
            foreach (var indexInList in indexes)
            {
                if (clusterGeometryIndexes.FindIndex(a => a.Contains(indexInList)) is var indexOfItemBelongingIn &&
                    indexOfItemBelongingIn != -1)
                    yield return indexOfItemBelongingIn;
            }
        }


        private void AddNonClusteredItems()
        {
            var orderedClusters = ClustersByDescriptor.OrderBy(ClusterMatchedWithInput);
            // OrderBy is stable, so clusters with fewer input members come first and ties keep
            // creation order; the intersection keeps only input indexes. Example: clusters {0,1,7}
            // and {2} with input 0,1,2 yield 2 and then 0,1.
            Input.InputGeometryIndexes = orderedClusters.SelectMany(a => a.GeometryIndexes().Intersect(Input.InputGeometryIndexes)).ToArray();
        }

        private int ClusterMatchedWithInput(ClusterByDescriptor clusterByDescriptor)
        {
            return clusterByDescriptor.GeometryIndexes().Intersect(Input.InputGeometryIndexes).Count();
        }

        private void CreateClusters()
        {
            for (var index = 0; index < Input.GeometriesDocument.Length; index++)
            {
                // Only geometries outside the input are tried, and they may join an existing
                // cluster but never start one; unmatched ones stay out.
                if (!Input.InputGeometryIndexes.Contains(index))
                {
                    var clusterMatch = FindDescriptorCluster(index);
                    if (clusterMatch.IsFound())
                    {
                        AddToCluster(index, clusterMatch);
                    }
                }
            }
        }

        private void AnalyzeIndexes(int[] indexes)
        {
            for (int i = 0; i < indexes.Length; i++)
            {
                var index = indexes[i];
                var clusterMatch = FindDescriptorCluster(index);
                if (!clusterMatch.IsFound())
                {
                    CreateNewClusterForIndex(index);
                }
                else
                    AddToCluster(index, clusterMatch);
            }
        }

        private void CreateNewClusterForIndex(int index)
        {
            // The first member becomes the cluster's reference and is stored with
            // RelativeReflection false.
            var clusterByDescriptor = new ClusterByDescriptor(Common.ListFromSingleElement(new MatchByDescriptor(index, false)));
            ClustersByDescriptor.Add(clusterByDescriptor);
        }

        private void AddToCluster(int index, ClusterMatch clusterMatch)
        {
            // The mirror flag comes from comparing with the cluster's first member, so reflection
            // is relative to that member and may be null.
            var matchByDescriptor = new MatchByDescriptor(index, clusterMatch.GetMatch().Mirror);
            this.ClustersByDescriptor[clusterMatch.GetClusterIndex()].MatchByDescriptors.Add(matchByDescriptor);
        }

        private ClusterMatch FindDescriptorCluster(int index)
        {
            var geometryDocument = Input.GeometriesDocument[index];

            for (var i = 0; i < ClustersByDescriptor.Count; i++)
            {
                var clusterByDescriptor = ClustersByDescriptor[i];
                // Only the first member is compared, not every member of the cluster.
                var entry = Input.GeometriesDocument[clusterByDescriptor.MatchByDescriptors[0].GeometryIndex];

                var match = geometryDocument.EqualsIsometrically(entry);
                if (match.Same)
                {
                    return new ClusterMatch(i, match);
                }
            }

            return new ClusterMatch();
        }

        /// <summary>
        ///     Gets the geometry indexes of all clusters that hold more than one geometry.
        /// </summary>
        internal IEnumerable<int> GetGroupedGeometryIndexes()
        {
            return ClustersByDescriptor.Where(a => a.MatchByDescriptors.Count > 1).SelectMany(a => a.GeometryIndexes());
        }
    }
}
