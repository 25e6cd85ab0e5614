// Stand-in for the host's image data service (Maps.Plugins.Interfaces.Services): the image pyramid of a tile layer of
// the layer tree, the only layers with image data on the stand-in host. A tile is 64 x 64 pixels (as the stand-in
// StitchingService draws it by default), so a pixel is the tile's field width over 64.
using System;
using Rendario.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public class ImageDataService : IImageDataService
    {
        private const int TilePixels = 64;
        private readonly ILayersManagerService layersManagerService;

        /// <param name="layersManagerService">The layer tree; without one, no layer is there.</param>
        public ImageDataService(ILayersManagerService layersManagerService = null)
        {
            this.layersManagerService = layersManagerService;
        }

        public IImagePyramid GetPyramidForLayer(Guid layerGuid)
        {
            if (!(this.layersManagerService?.FindLayer(layerGuid) is ITileLayer tileLayer))
            {
                throw new InvalidOperationException("There is no image data for the layer " + layerGuid + ".");
            }

            var pixel = new Length(tileLayer.TileHfw.Meters / TilePixels);
            return new ImagePyramid(new SizeLength(pixel, pixel));
        }

        private sealed class ImagePyramid : IImagePyramid
        {
            public ImagePyramid(SizeLength pixelSize)
            {
                this.PixelSize = pixelSize;
            }

            public SizeLength PixelSize { get; }
        }
    }
}
