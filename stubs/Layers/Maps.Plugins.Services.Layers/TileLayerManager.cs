// Stand-in for the host's tile layer manager (Maps.Plugins.Interfaces): the microscope plug-in part that serves tile
// layers. It gives tile layers the microscope's field width and limits their tile field width.
using System;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Services.Layers
{
    public class TileLayerManager : ITileLayerManager
    {
        private readonly IMicroscopeManager microscopeManager;

        /// <summary>Creates the manager of the microscope plug-in (the microscope, when given, supplies the field width).</summary>
        public TileLayerManager(Guid pluginGuid, IMicroscopeManager microscopeManager = null)
        {
            this.PluginGuid = pluginGuid;
            this.microscopeManager = microscopeManager;
        }

        public Guid PluginGuid { get; }

        public bool IsUserCreatable { get; set; } = true;

        public bool IsScanRotationSupported { get; set; } = true;

        /// <summary>The tile field width used when no microscope supplies one.</summary>
        public Length DefaultTileHfw { get; set; } = Length.FromMicrometers(100);

        /// <summary>The largest tile field width the microscope allows.</summary>
        public Length TileHfwMax { get; set; } = Length.FromMicrometers(1000);

        /// <summary>The field width the microscope images with now.</summary>
        public Length CurrentTileHfw
        {
            get
            {
                var hfw = this.microscopeManager?.Hfw ?? Length.Empty;
                return hfw > Length.Empty ? hfw : this.DefaultTileHfw;
            }
        }

        public void ApplyMicroscopeSettings(ITileLayer tileLayer)
        {
            tileLayer.TileHfw = this.CurrentTileHfw.ToPluginType();
        }

        public ITileLayerLimits GetLimits(ITileLayer tileLayer)
        {
            return new TileLayerLimits(this.TileHfwMax);
        }
    }
}
