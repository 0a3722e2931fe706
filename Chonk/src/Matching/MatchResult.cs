/*
 * Holds a selection of indexes with an integer rank and a floating-point score, all set in the
 * constructor and writable afterward.
 */
using System.Collections.Generic;

namespace Chonk.Matching
{
    internal class MatchResult
    {
        internal List<int> SelectedIndexes { get; set; }
        internal int Rank { get; set; }
        internal double Score { get; set; }

        public MatchResult(List<int> selectedIndexes, int rank, double score)
        {
            SelectedIndexes = selectedIndexes;
            Rank = rank;
            Score = score;
        }
    }
}
