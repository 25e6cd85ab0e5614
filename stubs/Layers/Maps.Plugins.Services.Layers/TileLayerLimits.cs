// Stand-in for the host's tile layer limits (ITileLayerLimits of Maps.Plugins.Interfaces): what a microscope allows a tile layer.
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Services.Layers
{
    public class TileLayerLimits : ITileLayerLimits
    {
        public TileLayerLimits(Length tileHfwMax)
        {
            this.TileHfwMax = tileHfwMax;
        }

        public Length TileHfwMax { get; }
    }
}
