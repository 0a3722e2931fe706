/*
 * Carries the outcome of a geometry comparison: whether the shapes are the same, whether one
 * mirrors the other, and a scale. Fields a constructor does not take keep their defaults, so
 * Mirror stays null, Scale 0 and Same false unless given.
 */
namespace Chonk.GroupingByDescriptor
{
    public class Match
    {
        public bool Same { get; set; }
        public bool? Mirror { get; set; }
        public double Scale { get; set; }

        public Match(bool same)
        {
            Same = same;
        }

        public Match(bool same, double scale)
        {
            Same = same;
            Scale = scale;
        }

        public Match(bool same, bool? mirror)
        {
            Same = same;
            Mirror = mirror;
        }

        public Match(bool same, bool? mirror, double scale)
        {
            Same = same;
            Mirror = mirror;
            Scale = scale;
        }
        
        public Match()
        {
        }
    }
}
