// Stand-in for the host's tile layer manager (Maps.Plugins.Interfaces): the microscope plug-in part that serves tile layers.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface ITileLayerManager
    {
        /// <summary>The guid of the microscope plug-in the manager belongs to.</summary>
        Guid PluginGuid { get; }

        bool IsUserCreatable { get; }

        bool IsScanRotationSupported { get; }

        /// <summary>Gives the tile layer the microscope's current imaging settings.</summary>
        void ApplyMicroscopeSettings(ITileLayer tileLayer);

        /// <summary>The limits the microscope puts on the tile layer (null when there are none).</summary>
        ITileLayerLimits GetLimits(ITileLayer tileLayer);
    }
}
