/*
 * Pairs placed content elements with the score of that placement.
 */
namespace SpaceFill.Fill;

public class Candidate ( IEnumerable<ContentElement> contentElements, Score score )
{
	public IEnumerable<ContentElement> ContentElements { get; set; } = contentElements;
	public Score Score { get; set; } = score;
}
