// Stand-in for the host's layer edit tab (Maps.Plugins.Interfaces.UIElements): the base of the controls a plug-in adds to
// the layer edit panel (src names it in the region comments of TileSetArrayResultsControlPlugin).
using Maps.Plugins.Interfaces.Tools;

namespace Maps.Plugins.Interfaces.UIElements
{
    /// <summary>A tab of the layer edit panel: its control, header and place.</summary>
    public interface ILayerEditHeader : IControl
    {
        string Header { get; }

        /// <summary>Where the tab goes; lower comes first.</summary>
        int RequestedPositionInUi { get; }
    }
}
