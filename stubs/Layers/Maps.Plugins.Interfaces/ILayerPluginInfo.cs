// Stand-in for the host's layer plug-in info (Maps.Plugins.Interfaces): which plug-in owns a layer.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface ILayerPluginInfo
    {
        /// <summary>The guid of the plug-in that owns the layer.</summary>
        Guid PluginGuid { get; set; }
    }
}
