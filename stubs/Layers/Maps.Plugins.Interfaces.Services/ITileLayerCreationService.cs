// Stand-in for the host's tile layer creation service (Maps.Plugins.Interfaces.Services): creates and copies tile layers.
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ITileLayerCreationService
    {
        /// <summary>Creates a tile layer as the parameters say, or returns null when it cannot.</summary>
        ITileLayer CreateTileLayer(TileLayerCreationParameters parameters);

        /// <summary>Creates a copy of the tile layer as the parameters say (its tiles not acquired), or null.</summary>
        ITileLayer CreateCopyOfTileLayer(TileCopyParameters parameters, ITileLayer tileLayerToCopy);
    }
}
