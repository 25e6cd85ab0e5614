// Stand-in for the host's layer data cache (Maps.Plugins.Services.Layers.DataCache): a plug-in's data kept with a layer.
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Services.Layers.DataCache
{
    public interface ILayerDataCache<T>
        where T : class
    {
        /// <summary>The layer's data, or null when it has none (or the layer is null or of another kind).</summary>
        T GetParameters(ILayer layer);

        /// <summary>The layer's data, created (empty) when it has none yet.</summary>
        T GetOrCreateParameters(ILayer layer);

        void RemoveParameters(ILayer layer);
    }
}
