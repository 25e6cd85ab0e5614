// Stand-in for the host maker's OpenCV helper (Maps.Common.OpenCV): does the real work on real image files (.tif) with
// System.Drawing (libgdiplus under Mono).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Maps.Common.OpenCV
{
    public class OpenCV : IOpenCV
    {
        public OpenCvSharp.Size GetImageSize(string imageFile)
        {
            CheckExists(imageFile);
            using (var stream = new MemoryStream(File.ReadAllBytes(imageFile)))
            using (var image = Image.FromStream(stream))
            {
                return new OpenCvSharp.Size(image.Width, image.Height);
            }
        }

        public void BloatImage(string imageFile, OpenCvSharp.Size size)
        {
            using (var source = LoadBitmap(imageFile))
            {
                if (size.Width < source.Width || size.Height < source.Height)
                {
                    throw new ArgumentException(
                        $"Cannot bloat a {source.Width}x{source.Height} image to the smaller size {size.Width}x{size.Height}.");
                }

                using (var bloated = new Bitmap(size.Width, size.Height, source.PixelFormat))
                {
                    if ((source.PixelFormat & PixelFormat.Indexed) != 0)
                    {
                        bloated.Palette = source.Palette;
                    }

                    CopyResolution(source, bloated);
                    CopyInto(source, bloated);
                    try
                    {
                        bloated.Save(imageFile, ImageFormat.Tiff);
                        return;
                    }
                    catch (Exception ex) when (ex is NotImplementedException || ex is System.Runtime.InteropServices.ExternalException)
                    {
                        // libgdiplus cannot write every pixel format (e.g. 8 bit indexed) as TIFF: fall back to 24 bit RGB.
                    }
                }

                using (var bloated = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
                {
                    CopyResolution(source, bloated);
                    CopyInto(source, bloated);
                    bloated.Save(imageFile, ImageFormat.Tiff);
                }
            }
        }

        /// <summary>Loads the image into memory, so that the file is free to be written over.</summary>
        private static Bitmap LoadBitmap(string imageFile)
        {
            CheckExists(imageFile);
            using (var stream = new MemoryStream(File.ReadAllBytes(imageFile)))
            using (var image = Image.FromStream(stream))
            {
                var format = image.PixelFormat;
                if (Image.GetPixelFormatSize(format) == 0 || format == PixelFormat.Format16bppGrayScale)
                {
                    format = PixelFormat.Format32bppArgb;
                }

                var bitmap = new Bitmap(image.Width, image.Height, format);
                if ((format & PixelFormat.Indexed) != 0)
                {
                    bitmap.Palette = image.Palette;
                }

                CopyResolution(image, bitmap);
                CopyInto((Bitmap)image, bitmap);
                return bitmap;
            }
        }

        private static void CheckExists(string imageFile)
        {
            if (!File.Exists(imageFile))
            {
                throw new FileNotFoundException("Image file not found.", imageFile);
            }
        }

        private static void CopyResolution(Image source, Bitmap target)
        {
            if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
            {
                target.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            }
        }

        /// <summary>
        /// Copies the source's pixels, row by row, to the top left corner of the target. The target is at least as large and,
        /// when the pixel formats are the same, the bytes are copied as they are; otherwise the source is drawn.
        /// </summary>
        private static void CopyInto(Bitmap source, Bitmap target)
        {
            if (source.PixelFormat != target.PixelFormat)
            {
                using (var graphics = Graphics.FromImage(target))
                {
                    graphics.DrawImageUnscaled(source, 0, 0);
                }

                return;
            }

            var sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, source.PixelFormat);
            try
            {
                var targetData = target.LockBits(new Rectangle(0, 0, target.Width, target.Height), ImageLockMode.WriteOnly, target.PixelFormat);
                try
                {
                    int rowBytes = (source.Width * Image.GetPixelFormatSize(source.PixelFormat) + 7) / 8;
                    var row = new byte[rowBytes];
                    var blank = new byte[Math.Abs(targetData.Stride)];
                    for (int y = 0; y < target.Height; y++)
                    {
                        var targetRow = IntPtr.Add(targetData.Scan0, y * targetData.Stride);
                        Marshal.Copy(blank, 0, targetRow, blank.Length);
                        if (y < source.Height)
                        {
                            Marshal.Copy(IntPtr.Add(sourceData.Scan0, y * sourceData.Stride), row, 0, rowBytes);
                            Marshal.Copy(row, 0, targetRow, rowBytes);
                        }
                    }
                }
                finally
                {
                    target.UnlockBits(targetData);
                }
            }
            finally
            {
                source.UnlockBits(sourceData);
            }
        }
    }
}
