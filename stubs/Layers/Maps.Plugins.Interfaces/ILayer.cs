// Stand-in for the host's layer (Maps.Plugins.Interfaces): a node of the layer tree.
using System;
using System.ComponentModel;
using Maps.Plugins.DataTypes;

namespace Maps.Plugins.Interfaces
{
    public interface ILayer : ILayerPluginInfo, INotifyPropertyChanged
    {
        Guid Guid { get; }

        string DisplayName { get; set; }

        LayerPermission Permissions { get; set; }

        bool Visible { get; set; }

        bool IsSelected { get; }

        bool HiddenInTreeview { get; }

        /// <summary>True once the layer has been deleted from the layer tree.</summary>
        bool IsDestroyed { get; }

        /// <summary>Raised when the layer has been deleted from the layer tree.</summary>
        event EventHandler Destroyed;
    }
}
