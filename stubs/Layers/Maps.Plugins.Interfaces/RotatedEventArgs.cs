// Stand-in for the host's rotated event arguments (Maps.Plugins.Interfaces): how far a layer's rotation turned.
using System;
using Maps.Plugins.DataTypes;

namespace Maps.Plugins.Interfaces
{
    public class RotatedEventArgs : EventArgs
    {
        public RotatedEventArgs(AngleValue rDelta)
        {
            this.RDelta = rDelta;
        }

        public AngleValue RDelta { get; }
    }
}
