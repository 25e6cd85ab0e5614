// Stand-in for the host's annotation layer data cache (Maps.Plugins.Services.Layers.DataCache): a plug-in's data kept
// with annotation layers.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Services.Layers.DataCache
{
    public class AnnotationLayerDataCache<T> : LayerDataCache<IAnnotationLayer, T>
        where T : class, new()
    {
        public AnnotationLayerDataCache(Guid pluginGuid)
            : base(pluginGuid)
        {
        }
    }
}
