// Stand-in for the host's layer icon provider (Maps.Plugins.Interfaces.Controls): icons the layer tree shows beside layers.
using System;
using System.Windows.Controls;

namespace Maps.Plugins.Interfaces.Controls
{
    /// <summary>Gives the layer tree an icon (and a status icon) for the layers of a plug-in.</summary>
    public interface ILayerIconProvider
    {
        /// <summary>The icon for the layer, or null when the provider has none.</summary>
        Control GetIconControl(ILayer layer);

        /// <summary>The status icon for the layer, or null when the provider has none.</summary>
        Control GetStatusIconControl(ILayer layer);

        /// <summary>Raised when a layer's status icon should be asked for again.</summary>
        event EventHandler<LayerEventArgs> StatusIconChanged;
    }
}
