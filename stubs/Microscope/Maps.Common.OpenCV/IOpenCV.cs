// Stand-in for the host maker's OpenCV helper (Maps.Common.OpenCV): the image file operations the plug-in uses.
using OpenCvSharp;

namespace Maps.Common.OpenCV
{
    public interface IOpenCV
    {
        /// <summary>The width and height, in pixels, of the image in the file.</summary>
        Size GetImageSize(string imageFile);

        /// <summary>Grows the image file's canvas to the given size, keeping the image at its top left corner.</summary>
        void BloatImage(string imageFile, Size size);
    }
}
