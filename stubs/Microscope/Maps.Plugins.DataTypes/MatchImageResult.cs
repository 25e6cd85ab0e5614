// Stand-in for the host's image match result (Maps.Plugins.DataTypes): whether the match passed and where it was found.
namespace Maps.Plugins.DataTypes
{
    public class MatchImageResult
    {
        public MatchImageResult(bool passed, MatchedLocation matchedLocation, double score)
        {
            this.Passed = passed;
            this.MatchedLocation = matchedLocation;
            this.Score = score;
        }

        public bool Passed { get; }

        public MatchedLocation MatchedLocation { get; }

        /// <summary>The normalised cross-correlation of the best match, -1 to 1.</summary>
        public double Score { get; }
    }
}
