// Stand-in for the host's image match parameters (Maps.Plugins.DataTypes): find the pattern image file in the search
// image file. The search image is taken to be centred on the pattern's location, turned by the pattern's angle.
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.DataTypes
{
    public class MatchImageParameters
    {
        public MatchImageParameters(
            string searchImageFile,
            string patternImageFile,
            Position patternImageLocation,
            Angle patternImageAngle,
            Length pixelSize,
            int patternImageWidth,
            int patternImageHeight)
        {
            this.SearchImageFile = searchImageFile;
            this.PatternImageFile = patternImageFile;
            this.PatternImageLocation = patternImageLocation;
            this.PatternImageAngle = patternImageAngle;
            this.PixelSize = pixelSize;
        }

        public string SearchImageFile { get; }

        public string PatternImageFile { get; }

        public Position PatternImageLocation { get; }

        public Angle PatternImageAngle { get; }

        public Length PixelSize { get; }
    }
}
