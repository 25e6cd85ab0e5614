// Stand-in for the host's layer group edit control (Maps.Plugins.Interfaces.Controls): a tab shown for some layer groups.
using Maps.Plugins.Interfaces.UIElements;

namespace Maps.Plugins.Interfaces.Controls
{
    /// <summary>A layer edit tab the host shows when a layer group it can serve is selected.</summary>
    public interface IGroupLayerEditControl : ILayerEditHeader
    {
        bool CanServe(ILayerGroup item);
    }
}
