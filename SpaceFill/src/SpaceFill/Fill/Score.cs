/*
 * Three placement scores whose plain average ranks candidates and clusters.
 */
namespace SpaceFill.Fill;

public class Score ( double contextualArea, double distanceToExamples, double currentProject )
{
	public double ContextualArea { get; set; } = contextualArea;
	public double DistanceToExamples { get; set; } = distanceToExamples;
	public double CurrentProject { get; set; } = currentProject;

	public double GetAverage ()
	{
		// Unweighted mean: 0.9, 0.6 and 0.3 give 0.6.
		return (this.ContextualArea + this.DistanceToExamples + this.CurrentProject) / 3;
	}
}
