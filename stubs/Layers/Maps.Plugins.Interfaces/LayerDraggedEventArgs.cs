// Stand-in for the host's layer dragged event arguments (Maps.Plugins.Interfaces): how far a drag moved and turned a layer.
using System;
using Maps.Plugins.DataTypes;

namespace Maps.Plugins.Interfaces
{
    public class LayerDraggedEventArgs : EventArgs
    {
        public LayerDraggedEventArgs(LengthValue xDelta, LengthValue yDelta, AngleValue rDelta)
        {
            this.XDelta = xDelta;
            this.YDelta = yDelta;
            this.RDelta = rDelta;
        }

        public LengthValue XDelta { get; }

        public LengthValue YDelta { get; }

        public AngleValue RDelta { get; }
    }
}
