// Stand-in for the host's pattern image finder parameters (Maps.Common.OpenCV). The plug-in passes the threshold and the
// count limit it shows the user, then four fixed numbers: 0.7 and 3.0, and the angle range -179 to 179 degrees.
namespace Maps.Common.OpenCV
{
    public class PatternImageFinderParameters
    {
        public PatternImageFinderParameters(
            double threshold,
            int maximumMatches,
            double parameter3,
            double parameter4,
            double minimumAngleDegrees,
            double maximumAngleDegrees)
        {
            this.Threshold = threshold;
            this.MaximumMatches = maximumMatches;
            this.Parameter3 = parameter3;
            this.Parameter4 = parameter4;
            this.MinimumAngleDegrees = minimumAngleDegrees;
            this.MaximumAngleDegrees = maximumAngleDegrees;
        }

        /// <summary>The score (0 to 1) a match needs.</summary>
        public double Threshold { get; }

        /// <summary>The most matches to return.</summary>
        public int MaximumMatches { get; }

        public double Parameter3 { get; }

        public double Parameter4 { get; }

        public double MinimumAngleDegrees { get; }

        public double MaximumAngleDegrees { get; }
    }
}
