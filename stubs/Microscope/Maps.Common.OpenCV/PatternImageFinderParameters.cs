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
        }
    }
}
