// Stand-in for the host's image data service (Maps.Plugins.Interfaces.Services): an in-memory table of the image pyramids
// of layers, filled by whoever makes the layers (SetPyramid).
using System;
using System.Collections.Generic;
using Rendario.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public class ImageDataService : IImageDataService
    {
        private readonly Dictionary<Guid, IImagePyramid> pyramids = new Dictionary<Guid, IImagePyramid>();

        public void SetPyramid(Guid layerGuid, IImagePyramid pyramid)
        {
            lock (this.pyramids)
            {
                this.pyramids[layerGuid] = pyramid ?? throw new ArgumentNullException(nameof(pyramid));
            }
        }

        public void SetPixelSize(Guid layerGuid, SizeLength pixelSize)
        {
            this.SetPyramid(layerGuid, new ImagePyramid(pixelSize));
        }

        public IImagePyramid GetPyramidForLayer(Guid layerGuid)
        {
            lock (this.pyramids)
            {
                if (this.pyramids.TryGetValue(layerGuid, out var pyramid))
                {
                    return pyramid;
                }
            }

            throw new InvalidOperationException("There is no image data for the layer " + layerGuid + ".");
        }
    }
}
