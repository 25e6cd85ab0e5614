// Stand-in for the host's annotation layer edit control (Maps.Plugins.Interfaces.Controls): a tab shown for some annotations.
using Maps.Plugins.Interfaces.UIElements;

namespace Maps.Plugins.Interfaces.Controls
{
    /// <summary>A layer edit tab the host shows when an annotation layer it can serve is selected.</summary>
    public interface IAnnotationLayerEditControl : ILayerEditHeader
    {
        bool CanServe(IAnnotationLayer item);
    }
}
