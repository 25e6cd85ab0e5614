// Stand-in for the host's selection service (Maps.Plugins.Interfaces.Services): the layer selected in the tree;
// CurrentLayerChanged fires synchronously, and a deleted layer is no longer selected.
using System;
using Maps.Plugins.DataTypes.Layers;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services.Layers
{
    public class SelectionService : ISelectionService
    {
        private readonly object selectionLock = new object();
        private ILayer currentLayer;

        /// <summary>Creates the service; with a layer tree, deleting the selected layer clears the selection.</summary>
        public SelectionService(ILayersManagerService layersManagerService = null)
        {
            if (layersManagerService != null)
            {
                layersManagerService.LayerRemoved += (sender, args) =>
                {
                    if (args.Layer != null && args.Layer == this.CurrentLayer)
                    {
                        this.SelectLayer(null);
                    }
                };
            }
        }

        public event EventHandler CurrentLayerChanged;

        public ILayer CurrentLayer
        {
            get
            {
                lock (this.selectionLock)
                {
                    return this.currentLayer;
                }
            }
        }

        public void SelectLayer(ILayer layer)
        {
            ILayer previous;
            lock (this.selectionLock)
            {
                previous = this.currentLayer;
                if (previous == layer)
                {
                    return;
                }

                this.currentLayer = layer;
            }

            if (previous is LayerBase previousLayer)
            {
                previousLayer.IsSelected = false;
            }

            if (layer is LayerBase newLayer)
            {
                newLayer.IsSelected = true;
            }

            this.CurrentLayerChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
