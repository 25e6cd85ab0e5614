// Stand-in for the host's image processing service (Maps.Plugins.Interfaces.Services).
// MatchImageAsync does real work: it reads both image files (System.Drawing) and finds where the pattern image fits best
// in the search image by normalised cross-correlation over translations (coarse to fine on halved copies; no rotation).
// The search image is taken to be centred on the pattern's location and turned by the pattern's angle (counter-clockwise,
// image y down = stage y up), so the matched location is the pattern's location moved against the found shift (where it
// must go for the pattern to line up with the search image: RefinementImageMatcher moves a section by that); its R is the
// pattern's angle. The match passes when the score reaches MinimumScore.
// MatchAndFindImages has no pixels of the search layers to look at: it finds nothing, reporting progress per layer and
// stopping when cancelled.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Maps.Common.OpenCV;
using Maps.Plugins.DataTypes;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public class ImageProcessingService : IImageProcessingService
    {
        private const int CoarsestMaximumSize = 64;
        private const int SmallestPatternSize = 8;

        /// <summary>The score (normalised cross-correlation, -1 to 1) a match needs to pass.</summary>
        private const double MinimumScore = 0.5;

        public Task<PatternImageFinderResult> MatchAndFindImages(
            PatternImageFinderParameters parameters,
            IList<IVisibleLayer> searchLayers,
            object patternImage,
            Length patternImagePixelSize,
            Action<double, string> progress,
            CancellationToken cancellationToken)
        {
            for (int i = 0; i < searchLayers.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                progress?.Invoke(100.0 * i / searchLayers.Count, "Searching layer " + (i + 1) + " of " + searchLayers.Count);
            }

            if (!cancellationToken.IsCancellationRequested)
            {
                progress?.Invoke(100.0, "Done");
            }

            return Task.FromResult(new PatternImageFinderResult(new List<MatchedLocation>()));
        }

        public Task<MatchImageResult> MatchImageAsync(MatchImageParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            return Task.Run(() => this.MatchImage(parameters));
        }

        private MatchImageResult MatchImage(MatchImageParameters parameters)
        {
            var search = GrayImage.Load(parameters.SearchImageFile);
            var pattern = GrayImage.Load(parameters.PatternImageFile);

            // Coarse to fine: halve both images until the search image is small, keeping the pattern large enough.
            var searchLevels = new List<GrayImage> { search };
            var patternLevels = new List<GrayImage> { pattern };
            while (Math.Max(searchLevels.Last().Width, searchLevels.Last().Height) > CoarsestMaximumSize &&
                   Math.Min(patternLevels.Last().Width, patternLevels.Last().Height) >= 2 * SmallestPatternSize)
            {
                searchLevels.Add(searchLevels.Last().Halve());
                patternLevels.Add(patternLevels.Last().Halve());
            }

            int level = searchLevels.Count - 1;
            var coarseSearch = searchLevels[level];
            var coarsePattern = patternLevels[level];
            var best = FindBest(coarseSearch, coarsePattern,
                -coarsePattern.Width / 2, coarseSearch.Width - (coarsePattern.Width + 1) / 2,
                -coarsePattern.Height / 2, coarseSearch.Height - (coarsePattern.Height + 1) / 2);

            for (level--; level >= 0; level--)
            {
                int x = best.X * 2;
                int y = best.Y * 2;
                best = FindBest(searchLevels[level], patternLevels[level], x - 2, x + 2, y - 2, y + 2);
            }

            double pixelSize = parameters.PixelSize.Meters;
            double shiftX = -(best.X + pattern.Width / 2.0 - search.Width / 2.0) * pixelSize;
            double shiftY = (best.Y + pattern.Height / 2.0 - search.Height / 2.0) * pixelSize;
            double angle = parameters.PatternImageAngle.Radians;
            double stageShiftX = shiftX * Math.Cos(angle) - shiftY * Math.Sin(angle);
            double stageShiftY = shiftX * Math.Sin(angle) + shiftY * Math.Cos(angle);

            var location = parameters.PatternImageLocation;
            var matchedPosition = new Position(
                (location.X ?? Length.Empty) + Length.FromMeters(stageShiftX),
                (location.Y ?? Length.Empty) + Length.FromMeters(stageShiftY),
                location.Z,
                location.R);
            var matched = new MatchedLocation(
                matchedPosition,
                parameters.PatternImageAngle,
                Length.FromMeters(pattern.Width * pixelSize),
                Length.FromMeters(pattern.Height * pixelSize));
            return new MatchImageResult(best.Score >= MinimumScore, matched);
        }

        /// <summary>The placement (pattern's top left in the search image) with the best score within the ranges.</summary>
        private static Placement FindBest(GrayImage search, GrayImage pattern, int minX, int maxX, int minY, int maxY)
        {
            var best = new Placement(0, 0, double.NegativeInfinity);
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    double score = Correlate(search, pattern, x, y);
                    if (score > best.Score ||
                        (score == best.Score && Math.Abs(x) + Math.Abs(y) < Math.Abs(best.X) + Math.Abs(best.Y)))
                    {
                        best = new Placement(x, y, score);
                    }
                }
            }

            return best;
        }

        /// <summary>
        /// The normalised cross-correlation of the pattern placed with its top left at (x, y) in the search image, over the
        /// part where they overlap; -1 when they overlap on less than half the pattern or either part is flat.
        /// </summary>
        private static double Correlate(GrayImage search, GrayImage pattern, int x, int y)
        {
            int left = Math.Max(0, x);
            int top = Math.Max(0, y);
            int right = Math.Min(search.Width, x + pattern.Width);
            int bottom = Math.Min(search.Height, y + pattern.Height);
            int count = (right - left) * (bottom - top);
            if (right <= left || bottom <= top || 2 * count < pattern.Width * pattern.Height)
            {
                return -1.0;
            }

            double sumS = 0, sumP = 0, sumSS = 0, sumPP = 0, sumSP = 0;
            for (int sy = top; sy < bottom; sy++)
            {
                int searchRow = sy * search.Width;
                int patternRow = (sy - y) * pattern.Width - x;
                for (int sx = left; sx < right; sx++)
                {
                    double s = search.Pixels[searchRow + sx];
                    double p = pattern.Pixels[patternRow + sx];
                    sumS += s;
                    sumP += p;
                    sumSS += s * s;
                    sumPP += p * p;
                    sumSP += s * p;
                }
            }

            double varS = sumSS - sumS * sumS / count;
            double varP = sumPP - sumP * sumP / count;
            if (varS <= 1e-9 || varP <= 1e-9)
            {
                return -1.0;
            }

            return (sumSP - sumS * sumP / count) / Math.Sqrt(varS * varP);
        }

        private struct Placement
        {
            public Placement(int x, int y, double score)
            {
                this.X = x;
                this.Y = y;
                this.Score = score;
            }

            public int X { get; }

            public int Y { get; }

            public double Score { get; }
        }

        /// <summary>A grey-level copy of an image: one float per pixel, row by row.</summary>
        private sealed class GrayImage
        {
            private GrayImage(int width, int height)
            {
                this.Width = width;
                this.Height = height;
                this.Pixels = new float[width * height];
            }

            public int Width { get; }

            public int Height { get; }

            public float[] Pixels { get; }

            public static GrayImage Load(string file)
            {
                if (!File.Exists(file))
                {
                    throw new FileNotFoundException("Image file not found.", file);
                }

                using (var stream = new MemoryStream(File.ReadAllBytes(file)))
                using (var image = Image.FromStream(stream))
                using (var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                    }

                    var gray = new GrayImage(bitmap.Width, bitmap.Height);
                    var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        var row = new byte[bitmap.Width * 4];
                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), row, 0, row.Length);
                            for (int x = 0; x < bitmap.Width; x++)
                            {
                                // Bytes are B, G, R, A.
                                gray.Pixels[y * bitmap.Width + x] = 0.114f * row[4 * x] + 0.587f * row[4 * x + 1] + 0.299f * row[4 * x + 2];
                            }
                        }
                    }
                    finally
                    {
                        bitmap.UnlockBits(data);
                    }

                    return gray;
                }
            }

            /// <summary>A copy at half the width and height, each pixel the mean of four.</summary>
            public GrayImage Halve()
            {
                var half = new GrayImage(Math.Max(1, this.Width / 2), Math.Max(1, this.Height / 2));
                for (int y = 0; y < half.Height; y++)
                {
                    for (int x = 0; x < half.Width; x++)
                    {
                        int x0 = Math.Min(2 * x, this.Width - 1);
                        int x1 = Math.Min(2 * x + 1, this.Width - 1);
                        int y0 = Math.Min(2 * y, this.Height - 1);
                        int y1 = Math.Min(2 * y + 1, this.Height - 1);
                        half.Pixels[y * half.Width + x] = 0.25f * (this.Pixels[y0 * this.Width + x0] + this.Pixels[y0 * this.Width + x1] +
                                                                  this.Pixels[y1 * this.Width + x0] + this.Pixels[y1 * this.Width + x1]);
                    }
                }

                return half;
            }
        }
    }
}
