/*
 * Pairs a visible layer with a resize factor and pixel size; only the layer is fixed at
 * construction.
 */
using Rendario.Types;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow
{
    public class SearchImageData
    {
        public IVisibleLayer Layer { get; }

        public double ResizeFactor { get; set; }

        public SizeLength PixelSize { get; set; }

        public SearchImageData(IVisibleLayer layer)
        {
            this.Layer = layer;
        }
    }
}
