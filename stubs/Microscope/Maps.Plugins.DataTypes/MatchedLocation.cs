// Stand-in for a location where the host's image matching found a pattern (Maps.Plugins.DataTypes): the stage position
// of the pattern's centre, the pattern's angle there and its size.
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.DataTypes
{
    public class MatchedLocation
    {
        public MatchedLocation(Position stagePosition, Angle r, Length width, Length height)
        {
            this.StagePosition = stagePosition;
            this.R = r;
            this.Width = width;
            this.Height = height;
        }

        public Position StagePosition { get; }

        public Angle R { get; }

        public Length Width { get; }

        public Length Height { get; }
    }
}
