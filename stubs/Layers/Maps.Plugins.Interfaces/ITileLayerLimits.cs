// Stand-in for the host's tile layer limits (Maps.Plugins.Interfaces): what the microscope allows a tile layer.
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces
{
    public interface ITileLayerLimits
    {
        Length TileHfwMax { get; }
    }
}
