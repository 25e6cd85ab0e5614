// Stand-in for the host's image pyramid of a layer (Maps.Plugins.Interfaces.Services): holds the full-resolution pixel size.
using Rendario.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public class ImagePyramid : IImagePyramid
    {
        public ImagePyramid(SizeLength pixelSize)
        {
            this.PixelSize = pixelSize;
        }

        public SizeLength PixelSize { get; }
    }
}
