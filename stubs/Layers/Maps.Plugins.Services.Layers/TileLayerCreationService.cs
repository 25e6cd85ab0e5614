// Stand-in for the host's tile layer creation service (Maps.Plugins.Interfaces.Services): makes tile layers and copies
// of them in the in-memory layer tree.
using System;
using Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Services.Layers
{
    public class TileLayerCreationService : ITileLayerCreationService
    {
        private readonly LayersManagerService layersManagerService;
        private readonly ISelectionService selectionService;

        /// <summary>Creates the service on the layer tree (a selection service, when given, selects layers asked to be).</summary>
        public TileLayerCreationService(LayersManagerService layersManagerService, ISelectionService selectionService = null)
        {
            this.layersManagerService = layersManagerService;
            this.selectionService = selectionService;
        }

        public ITileLayer CreateTileLayer(TileLayerCreationParameters parameters)
        {
            var manager = parameters.TileLayerManager ?? this.layersManagerService.DefaultTileLayerManager;
            var tileHfw = parameters.TileHfw ?? (manager as TileLayerManager)?.CurrentTileHfw ?? Length.FromMicrometers(100);
            if (tileHfw.Meters <= 0.0)
            {
                return null;
            }

            var name = !string.IsNullOrEmpty(parameters.Name) ? parameters.Name : (parameters.DefaultName ?? "Tile Set");
            var width = parameters.Width.Meters > 0.0 ? parameters.Width : tileHfw;
            var height = parameters.Height.Meters > 0.0 ? parameters.Height : tileHfw;
            var tileLayer = new TileLayer(name, parameters.Origin, width, height, parameters.AreaRotation, tileHfw, manager, parameters.Rows, parameters.Columns);
            this.layersManagerService.AddLayer(tileLayer, parameters.TargetGroup);
            if (parameters.Select)
            {
                this.selectionService?.SelectLayer(tileLayer);
            }

            return tileLayer;
        }

        public ITileLayer CreateCopyOfTileLayer(TileCopyParameters parameters, ITileLayer tileLayerToCopy)
        {
            if (!(tileLayerToCopy is TileLayer original))
            {
                return null;
            }

            var name = !string.IsNullOrEmpty(parameters.Name) ? parameters.Name : original.DisplayName;
            var pluginGuid = parameters.PluginGuid != Guid.Empty ? parameters.PluginGuid : original.PluginGuid;
            var copy = original.CreateCopy(name, parameters.Origin, pluginGuid);
            this.layersManagerService.AddLayer(copy, parameters.TargetGroup);
            return copy;
        }
    }
}
