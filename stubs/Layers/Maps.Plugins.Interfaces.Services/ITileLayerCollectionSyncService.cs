// Stand-in for the host's tile layer synchronization service (Maps.Plugins.Interfaces.Services): keeps collections
// of tile layers whose settings change together.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ITileLayerCollectionSyncService
    {
        /// <summary>Starts synchronizing the tile layers; returns the id of the new collection.</summary>
        Guid SyncLayers(IEnumerable<ITileLayer> tileLayers);

        void AddLayerToSyncCollection(Guid syncCollectionId, ITileLayer tileLayer);
    }
}
