// Stand-in for the host's layer event arguments (Maps.Plugins.Interfaces): the layer an event is about.
using System;

namespace Maps.Plugins.Interfaces
{
    public class LayerEventArgs : EventArgs
    {
        public LayerEventArgs(ILayer layer)
        {
            this.Layer = layer;
        }

        public ILayer Layer { get; }
    }
}
