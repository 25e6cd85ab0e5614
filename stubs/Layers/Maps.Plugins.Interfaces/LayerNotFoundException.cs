// Stand-in for the host's layer not found exception (Maps.Plugins.Interfaces): no layer of the tree has the guid.
using System;

namespace Maps.Plugins.Interfaces
{
    public class LayerNotFoundException : Exception
    {
        public LayerNotFoundException(Guid layerGuid)
            : base($"No layer with guid {layerGuid} was found.")
        {
        }
    }
}
