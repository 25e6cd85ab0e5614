// Stand-in for the host's image data service (Maps.Plugins.Interfaces.Services): the image pyramid behind a layer.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IImageDataService
    {
        IImagePyramid GetPyramidForLayer(Guid layerGuid);
    }
}
