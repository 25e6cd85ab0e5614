// Stand-in for the host's layer data cache base (Maps.Plugins.Services.Layers.DataCache): a plug-in's data of one kind
// kept with layers of one kind.
using System;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Identifiers;

namespace Maps.Plugins.Services.Layers.DataCache
{
    public abstract class LayerDataCache<TLayer, T> : ILayerDataCache<T>
        where TLayer : class, ILayer
        where T : class, new()
    {
        private readonly LayerDataIdentifier identifier;

        protected LayerDataCache(Guid pluginGuid)
        {
            this.identifier = new LayerDataIdentifier(pluginGuid, typeof(T));
        }

        public T GetParameters(ILayer layer)
        {
            return layer is TLayer ? LayerDataStore.Get(layer, this.identifier) as T : null;
        }

        public T GetOrCreateParameters(ILayer layer)
        {
            if (!(layer is TLayer))
            {
                return null;
            }

            return (T)LayerDataStore.GetOrCreate(layer, this.identifier, () => new T());
        }

        public void RemoveParameters(ILayer layer)
        {
            if (layer is TLayer)
            {
                LayerDataStore.Remove(layer, this.identifier);
            }
        }
    }
}
