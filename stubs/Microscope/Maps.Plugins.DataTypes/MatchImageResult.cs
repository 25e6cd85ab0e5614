// Stand-in for the host's image match result (Maps.Plugins.DataTypes): whether the match passed and where it was found.
namespace Maps.Plugins.DataTypes
{
    public class MatchImageResult
    {
        public MatchImageResult(bool passed, MatchedLocation matchedLocation)
        {
            this.Passed = passed;
            this.MatchedLocation = matchedLocation;
        }

        public bool Passed { get; }

        public MatchedLocation MatchedLocation { get; }
    }
}
