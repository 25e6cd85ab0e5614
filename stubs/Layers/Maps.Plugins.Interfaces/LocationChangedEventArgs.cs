// Stand-in for the host's location changed event arguments (Maps.Plugins.Interfaces): how far a layer's origin moved.
using System;
using Maps.Plugins.DataTypes;

namespace Maps.Plugins.Interfaces
{
    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs(LengthValue xDelta, LengthValue yDelta)
        {
            this.XDelta = xDelta;
            this.YDelta = yDelta;
        }

        public LengthValue XDelta { get; }

        public LengthValue YDelta { get; }
    }
}
