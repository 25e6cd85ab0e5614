// Stand-in for the host's selection service (Maps.Plugins.Interfaces.Services): the layer selected in the tree.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ISelectionService
    {
        /// <summary>The selected layer, or null.</summary>
        ILayer CurrentLayer { get; }

        event EventHandler CurrentLayerChanged;

        /// <summary>Selects the layer; null clears the selection.</summary>
        void SelectLayer(ILayer layer);
    }
}
