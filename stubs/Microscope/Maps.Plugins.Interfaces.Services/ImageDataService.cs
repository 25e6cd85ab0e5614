// Stand-in for the host's image data service (Maps.Plugins.Interfaces.Services): the image pyramid of a tile layer of
// the layer tree, the only layers with image data on the stand-in host. A tile is StitchingService.TilePixels pixels
// wide (as the stand-in stitching draws it), so a pixel is the tile's field width over that.
using System;
using Rendario.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public class ImageDataService : IImageDataService
    {
        private readonly ILayersManagerService layersManagerService;

        public ImageDataService(ILayersManagerService layersManagerService)
        {
            this.layersManagerService = layersManagerService;
        }

        public IImagePyramid GetPyramidForLayer(Guid layerGuid)
        {
            if (!(this.layersManagerService.FindLayer(layerGuid) is ITileLayer tileLayer))
            {
                throw new InvalidOperationException("There is no image data for the layer " + layerGuid + ".");
            }

            var pixel = new Length(tileLayer.TileHfw.Meters / StitchingService.TilePixels);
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
