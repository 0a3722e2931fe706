/*
 * Runs the matching pipeline. A ClusterByDescriptorCreator is built from the geometries, wrapped
 * in an ObjectGraph with the search distance, and handed to a Searcher whose FindProposals yields
 * groups of geometry Ids. The static overload returns these directly with no progress or
 * cancellation, while the instance overload stores them in Proposals.
 */
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Chonk.Search
{
	public class AutoBlock
	{
		IEnumerable<IEnumerable<Guid>> proposals;

		/// <summary>
		/// Proposals of matching Geometries
		/// </summary>
		public IEnumerable<IEnumerable<Guid>> Proposals 
		{ 
			get => proposals;
			set => proposals = value;
		}

		/// <summary>
		/// Searches in the Geometry3d[] array the Geometry3d[] that has a similarity score
		/// </summary>
		public static IEnumerable<IEnumerable<Guid>> Run(IDocumentGeometry[] geometries, double searchDistance)
		{
            ClusterByDescriptorCreator clusterByDescriptorCreator = new ClusterByDescriptorCreator(geometries);

            ObjectGraph graph = new ObjectGraph(clusterByDescriptorCreator, searchDistance);
			Searcher searcher = new Searcher(
                graph, 
                progress: null);

			return searcher.FindProposals(default);
		}
		/// <summary>
		/// With no awaits this runs to completion on the calling thread. Progress must be non-null,
		/// and cancellation before the search returns without setting Proposals, which keeps its
		/// earlier value.
		/// </summary>
		public async Task Run(IDocumentGeometry[] geometries, double searchDistance, CancellationToken cancellationToken, IProgress<int> progress)
		{
			const int clustersBuiltProgress = 1;

			ClusterByDescriptorCreator clusterByDescriptorCreator = new ClusterByDescriptorCreator(geometries);
			progress.Report(clustersBuiltProgress);

			if (cancellationToken.IsCancellationRequested) return;

            ObjectGraph graph = new ObjectGraph(clusterByDescriptorCreator, searchDistance);
			progress.Report(10);

			if (cancellationToken.IsCancellationRequested) return;

			Searcher searcher = new Searcher(graph, progress);
			this.Proposals = searcher.FindProposals(cancellationToken);
		}
	}
}
