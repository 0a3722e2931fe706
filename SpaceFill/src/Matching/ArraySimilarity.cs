/*
 * Scores how alike two value arrays are as the mean of the ratios min/max taken position by
 * position, averaging each nested array first.
 */
namespace Matching;

internal class ArraySimilarity
{
	internal static double Similarity ( double[] reference, double[][] values )
	{
		var averages = values.Select ( static array => array.Average () ).ToArray ();
		return Similarity ( reference, averages );
	}

	public static double Similarity ( double[] reference, double[] values )
	{
		var scoreSum = 0d;

		for ( var index = 0; index < reference.Length; index++ )
		{
			var value1 = reference[index];
			var value2 = values[index];

			// Two zeros count as a perfect match; otherwise, for example, 2 against 4 scores 0.5.
			if ( value1 == 0 && value2 == 0 )
			{
				scoreSum++;
				continue;
			}

			var min = Math.Min ( value1, value2 );
			var max = Math.Max ( value1, value2 );
			scoreSum += min / max;
		}

		return scoreSum / reference.Length;
	}
}
