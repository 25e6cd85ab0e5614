// Stand-in for the host's layer group data cache (Maps.Plugins.Services.Layers.DataCache): a plug-in's data kept with
// layer groups.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Services.Layers.DataCache
{
    public class GroupLayerDataCache<T> : LayerDataCache<ILayerGroup, T>
        where T : class, new()
    {
        public GroupLayerDataCache(Guid pluginGuid)
            : base(pluginGuid)
        {
        }
    }
}
