/*
 * Fits candidate room clusters to the room being filled and places each fitting cluster's content.
 * Run tries every start point and both directions of the room's finish outline. It keeps
 * orientations whose interior angles and segment lengths agree with a cluster's statistics, then
 * scores them through GetScore and builds their content. Both scoring helpers reverse and shift
 * per-segment room data the same way as the points, so indices line up with the cluster's
 * sequences.
 */
using Chonk;
using Chonk.DocumentGeometries;
using Chonk.Geometry;
using Chonk.GroupingByMulti;
using Matching;
using Rhino.Geometry;
using SpaceFill.Search;
using Utils;

namespace SpaceFill.Fill;

public class Filler ( List<RoomCluster> roomClusterCandidates, RevitRoomSimplified roomToFill )
{
	private readonly List<RoomCluster> _roomClusterCandidates = roomClusterCandidates;
	private readonly RevitRoomSimplified _roomToFill = roomToFill;

	public List<List<Candidate>> Run ()
	{
		var wall = this._roomToFill.Finish;
		// Only clusters with one angle per outline point can pass the angle comparison below.
		var clustersWithMatchingAngles = this._roomClusterCandidates
			.Where ( roomCluster => roomCluster.Statistics.AngleSequence.Length == wall.Points.Count )
			.ToList ();
		var clusterSolutions = new List<List<Candidate>> ();

		for ( var clusterIndex = 0; clusterIndex < clustersWithMatchingAngles.Count; clusterIndex++ )
		{
			var roomCluster = clustersWithMatchingAngles[clusterIndex];
			var candidates = new List<Candidate> ();

			foreach ( var anchorIndex in Enumerable.Range ( 0, wall.Points.Count ) )
			{
				foreach ( var reversed in new[] {false, true} )
				{
					// A fresh list on each pass, so reversing it never reorders the room's own
					// points.
					var reshifted = wall.Points
						.Select ( static x => new Point3d ( x ) )
						.ToList ();
					if ( reversed ) reshifted.Reverse ();

					var currentAnchorArea = new Polygon (
						reshifted.CreateShiftedWrapped ( anchorIndex )
							.ToList () );

					if ( currentAnchorArea.GetInteriorAngles ()
						    .SameWithSameLength ( roomCluster.Statistics.AngleSequence, Common.EqualDoubles, Globals.absoluteTolerance ) )
					{
						var segments = currentAnchorArea.Explode ()
							.Select ( static segment => segment.Length )
							.ToArray ();
						var segmentLengths = roomCluster.Statistics.GetSegmentLengthsSequence ();
						var lengthsWork = true;

						// Every outline segment must fall in the cluster's length range at the
						// same index; one miss rejects this orientation.
						for ( var index = 0; index < segments.Length; index++ )
						{
							if ( !segmentLengths[index].IncludesParameter ( segments[index], Globals.absoluteTolerance ) )
							{
								lengthsWork = false;
								break;
							}
						}

						if ( !lengthsWork ) continue;

						var score = this.GetScore ( roomCluster, anchorIndex, reversed );

						// GetContentElements is an iterator, so its transforms are built only when
						// the elements are enumerated, and again on each enumeration.
						var contentElements = GetContentElements ( roomCluster, currentAnchorArea );
						var candidate = new Candidate ( contentElements, score );

						candidates.Add ( candidate );
					}
				}
			}

			// Clusters with no fitting orientation are dropped, which keeps First below from
			// meeting an empty list.
			if ( candidates.Any () )
			{
				var orderedSolutions = candidates.OrderByDescending ( static candidate => candidate.Score.GetAverage () ).ToList ();
				clusterSolutions.Add ( orderedSolutions );
			}
		}

		// Each inner list is already sorted, so First is its best candidate and clusters rank by
		// their best average.
		return clusterSolutions.OrderByDescending ( static clusters =>
			clusters.First ().Score.GetAverage () ).ToList ();
	}

	private Score GetScore ( RoomCluster roomCluster, int anchorIndex, bool reversed )
	{
		var contextualAreaScore = this.GetContextualAreaScore ( roomCluster, anchorIndex, reversed );
		var distanceToExamplesScore = this.GetDistanceToExamplesScore ( roomCluster, anchorIndex, reversed );
		var currentProject = this.GetCurrentProjectScore ( roomCluster.Statistics );

		return new Score ( contextualAreaScore, distanceToExamplesScore, currentProject );
	}

	private double GetDistanceToExamplesScore ( RoomCluster roomCluster, int anchorIndex, bool reversed )
	{
		var exampleSegmentLengths = this._roomToFill.Finish.Explode ()
			.Select ( static segment => segment.Length )
			.ToArray ();

		if ( reversed ) exampleSegmentLengths = ReverseArray ( exampleSegmentLengths );

		exampleSegmentLengths = exampleSegmentLengths.CreateShiftedWrapped ( anchorIndex ).ToArray ();
		// Keeps the best match over the cluster's documents; with no documents the result stays
		// double.MinValue.
		var maxDocumentLengthScores = double.MinValue;

		foreach ( var index in Enumerable.Range ( 0, roomCluster.GetDocumentsCount () ) )
		{
			var scoresPerSegment = new double[exampleSegmentLengths.Length];

			for ( var lengthsIndex = 0; lengthsIndex < exampleSegmentLengths.Length; lengthsIndex++ )
			{
				var currentExampleLength = exampleSegmentLengths[lengthsIndex];
				var currentDocumentLength = roomCluster.Statistics.GlobalSegmentSizes[lengthsIndex][index];
				// Relative error, indexed by segment then document: an example length of 4 against
				// a document length of 5 gives |0.8 - 1| = 0.2, and the same error on every
				// segment scores 0.8.
				scoresPerSegment[lengthsIndex] = Math.Abs ( currentExampleLength / currentDocumentLength - 1 );
			}

			var inverted = 1 - scoresPerSegment.Average ();
			maxDocumentLengthScores = Math.Max ( maxDocumentLengthScores, inverted );
		}

		return maxDocumentLengthScores;
	}

	private double GetCurrentProjectScore ( RoomClusterStatistics statistics )
	{
		// Share of true flags, so three of four gives 0.75; LINQ Average throws on an empty
		// sequence.
		return statistics.InCurrentProject.Average ( static inCurrentProject => inCurrentProject ? 1d : 0d );
	}

	private static IEnumerable<ContentElement> GetContentElements ( RoomCluster roomCluster, Polygon polygon )
	{
		var anchors = GeometryUtils.CreateAnchorPoints ( polygon );

		for ( var index = 0; index < roomCluster.Content.Length; index++ )
		{
			var contentLookup = roomCluster.Content[index];

			if ( contentLookup == null ) continue;

			foreach ( var nameKvp in contentLookup )
			{
				var nameKey = nameKvp.Key;
				var contentKeys = nameKvp.Value;

				foreach ( var contentKey in contentKeys )
				{
					var anchorTransform = GetAnchorTransform ( anchors[index] );
					var contentElementTransform = contentKey.GetTransformFromAnchorToContentLocal ();
					// Rhino applies the right operand first, so the anchor-local placement comes
					// first and the anchor's placement in the room comes second.
					var contentTransform = anchorTransform * contentElementTransform;
					yield return new ContentElement ( nameKey, contentTransform );
				}
			}
		}
	}

	private static Transform GetAnchorTransform ( DocumentGeometryCurve anchor )
	{
		// A unit frame of the origin and the x, y and z tips, used as the source side of the
		// anchor transform.
		var originCurve = new DocumentGeometryCurve (
			new[] {new Point3d (), new Point3d ( 1, 0, 0 ), new Point3d ( 0, 1, 0 ), new Point3d ( 0, 0, 1 )},
			Guid.NewGuid (), Array.Empty<GeometryType> (), false );

		var matchUniversalToAnchor = originCurve.EqualsIsometrically ( anchor );

		return TransformCreation.CreateSingleTransform ( originCurve, anchor, matchUniversalToAnchor );
	}

	private double GetContextualAreaScore ( RoomCluster roomCluster, int anchorIndex, bool reversed )
	{
		var exampleSegmentAreas = this._roomToFill.AverageAreaConnectingRoomOnSegments;

		if ( reversed ) exampleSegmentAreas = ReverseArray ( exampleSegmentAreas );

		exampleSegmentAreas = exampleSegmentAreas.CreateShiftedWrapped ( anchorIndex ).ToArray ();

		// ArraySimilarity walks the room's array, so the cluster's array must be at least that
		// long.
		return ArraySimilarity.Similarity ( exampleSegmentAreas, roomCluster.Statistics.AverageAreaConnectingRooms );
	}

	private static T[] ReverseArray<T> ( T[] array )
	{
		var arrayLength = array.Length;
		var reversedArray = new T[arrayLength];

		for ( var index = 0; index < arrayLength; index++ )
		{
			// Index i takes n-2-i wrapped, which is the original segment that segment i of a
			// reversed point ring spans; for n = 4 the order is 2,1,0,3. Adding n keeps the
			// remainder non-negative at i = n-1.
			var reversedIndex = (arrayLength - 2 - index + arrayLength) % arrayLength;
			reversedArray[index] = array[reversedIndex];
		}

		return reversedArray;
	}
}
