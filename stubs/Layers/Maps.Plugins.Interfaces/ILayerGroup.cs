// Stand-in for the host's layer group (Maps.Plugins.Interfaces): a layer holding child layers, back-most first.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces
{
    public interface ILayerGroup : ILayer
    {
        /// <summary>The child layers, in tree order: index 0 is the back-most, new layers go to the end.</summary>
        IList<ILayer> Layers { get; }

        bool IsExpanded { get; set; }
    }
}
