// Stand-in for the host's pattern image finder result (Maps.Common.OpenCV): the locations the pattern was found at.
using System.Collections.Generic;
using Maps.Plugins.DataTypes;

namespace Maps.Common.OpenCV
{
    public class PatternImageFinderResult
    {
        public PatternImageFinderResult(IList<MatchedLocation> foundLocations)
        {
            this.FoundLocations = foundLocations ?? new List<MatchedLocation>();
        }

        public IList<MatchedLocation> FoundLocations { get; }
    }
}
