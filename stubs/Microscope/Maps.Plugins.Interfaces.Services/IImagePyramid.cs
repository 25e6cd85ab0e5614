// Stand-in for the host's image pyramid of a layer (Maps.Plugins.Interfaces.Services): what the plug-in reads of it.
using Rendario.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IImagePyramid
    {
        /// <summary>The size of one pixel at full resolution.</summary>
        SizeLength PixelSize { get; }
    }
}
