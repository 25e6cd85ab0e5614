// Stand-in for the host's tile layer event arguments (Maps.Plugins.Interfaces): the tile layer an event is about.
namespace Maps.Plugins.Interfaces
{
    public class TileLayerEventArgs : LayerEventArgs
    {
        public TileLayerEventArgs(ITileLayer tileLayer)
            : base(tileLayer)
        {
            this.TileLayer = tileLayer;
        }

        public ITileLayer TileLayer { get; }
    }
}
