/*
 * Deletes project layers through the layers manager, always looking the layer up by GUID first, so
 * a layer not in the project yields a false result instead of being passed to DeleteLayer.
 */
namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    using System;
    using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
    using Maps.Plugins.Interfaces;
    using Maps.Plugins.Interfaces.Services;

    public class LayerDeletionHelper : ILayerDeletionHelper
    {
        private readonly ILayersManagerService layersManagerService;
        private readonly IATLoggingService loggingService;

        public LayerDeletionHelper(
            ILayersManagerService layersManagerService,
            IATLoggingService loggingService)
        {
            this.layersManagerService = layersManagerService;
            this.loggingService = loggingService;
        }

        public bool TryDeleteLayer(ILayer layerToDelete)
        {
            // A null layer returns false without writing a log entry.
            if (layerToDelete == null)
            {
                return false;
            }

            return this.TryDeleteLayer(layerToDelete.Guid);
        }

        public bool TryDeleteLayer(Guid layerToDeleteGuid)
        {
            // Even when given a layer object, deletion uses the instance the manager finds for
            // that GUID.
            var existingLayer = this.layersManagerService.FindLayer(layerToDeleteGuid);
            if (existingLayer != null)
            {
                this.layersManagerService.DeleteLayer(existingLayer);
                return true;
            }

            // A missing layer is logged at info level and not treated as an error.
            this.loggingService.Info(
                $"Attempting to delete layer with guid {layerToDeleteGuid}, but didn't find it in the project. Ignoring delete request.");
            return false;
        }
    }
}
