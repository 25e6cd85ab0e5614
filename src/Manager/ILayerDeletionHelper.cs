using System;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    /// <summary>
    /// Interface for safely deleting layers
    /// </summary>
    /// <remarks>
    /// Currently only used from AT Layer Group
    /// </remarks>
    public interface ILayerDeletionHelper
    {
        /// <summary>
        /// Tries to delete a layer
        /// </summary>
        /// <returns>whether or not the layer can/will be deleted</returns>
        bool TryDeleteLayer(ILayer layerToDelete);

        /// <summary>
        /// Tries to delete a layer
        /// </summary>
        /// <param name="layerToDeleteGuid"> guid of the layer to delete</param>
        /// <returns>whether or not the layer can/will be deleted</returns>
        bool TryDeleteLayer(Guid layerToDeleteGuid);
    }
}
