// Stand-in for the host's tile layer synchronization service (Maps.Plugins.Interfaces.Services): keeps the collections
// of tile layers to synchronize, by id.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services.Layers
{
    public class TileLayerCollectionSyncService : ITileLayerCollectionSyncService
    {
        private readonly Dictionary<Guid, List<ITileLayer>> collections = new Dictionary<Guid, List<ITileLayer>>();

        public Guid SyncLayers(IEnumerable<ITileLayer> tileLayers)
        {
            var id = Guid.NewGuid();
            lock (this.collections)
            {
                this.collections.Add(id, tileLayers.ToList());
            }

            return id;
        }

        public void AddLayerToSyncCollection(Guid syncCollectionId, ITileLayer tileLayer)
        {
            lock (this.collections)
            {
                if (!this.collections.TryGetValue(syncCollectionId, out var collection))
                {
                    throw new KeyNotFoundException($"No tile layer collection {syncCollectionId} is synchronized.");
                }

                if (!collection.Contains(tileLayer))
                {
                    collection.Add(tileLayer);
                }
            }
        }
    }
}
