/*
 * Holds adjustable search options with defaults: tolerance from Globals.absoluteTolerance at
 * construction, search distance 1, nesting off and at least 2 duplicates, and no setter checks its
 * value.
 */
namespace Chonk.Search
{
	public class AutoBlockSettings
	{
		private double tolerance = Globals.absoluteTolerance;
		private double searchDistance = 1;
		private bool nested = false;
		private int minAmountOfDuplication = 2;

		public double Tolerance 
		{
			get => tolerance;
			set => tolerance = value;
		}
		public double SearchDistance 
		{ 
			get => searchDistance;
			set => searchDistance = value;
		}
		public bool Nested 
		{
			get => nested;
			set => nested = value;
		}
		public int MinAmountOfDuplication
		{
			get => minAmountOfDuplication;
			set => minAmountOfDuplication = value;
		}
	}
}
