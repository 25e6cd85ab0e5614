// Stand-in for the host's measurement layer (Maps.Plugins.Interfaces): a measurement drawn in the viewer.
namespace Maps.Plugins.Interfaces
{
    public interface IMeasurementLayer : IVisibleLayer
    {
    }
}
