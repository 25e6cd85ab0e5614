// Stand-in for the host's image data service (Maps.Plugins.Interfaces.Services): no layer has image data on the stand-in host.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public class ImageDataService : IImageDataService
    {
        public IImagePyramid GetPyramidForLayer(Guid layerGuid)
        {
            throw new InvalidOperationException("There is no image data for the layer " + layerGuid + ".");
        }
    }
}
