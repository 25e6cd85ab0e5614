// Stand-in for the host's stitching service (Maps.Plugins.Interfaces.Services). It keeps every stitch job it is asked
// for (StitchJobs) and queues it as a processing job (ProcessingJob) with the processing job director, which runs it
// and reports it (JobCompleted): a tile layer is ready once it has acquired tiles, and stitching it writes a TIFF of its
// tile grid (Columns x Rows tiles of TilePixels x TilePixels, mid grey; there are no real tile images here) to the
// output file, making the folder if needed. Stitch-and-adjust-all queues a stitch of each layer to
// "<name> (stitched).tif" in the folder, then one more job that grows every result's canvas to the largest one
// (IOpenCV.BloatImage), as the adjustment job does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Maps.Common.OpenCV;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Interfaces.Services
{
    public class StitchingService : IStitchingService
    {
        private readonly IOpenCV openCV;
        private readonly IProcessingJobDirector processingJobDirector;
        private readonly List<QueueStitchJobParameters> stitchJobs = new List<QueueStitchJobParameters>();

        public StitchingService(IProcessingJobDirector processingJobDirector)
            : this(new OpenCV(), processingJobDirector)
        {
        }

        public StitchingService(IOpenCV openCV, IProcessingJobDirector processingJobDirector)
        {
            this.openCV = openCV ?? throw new ArgumentNullException(nameof(openCV));
            this.processingJobDirector = processingJobDirector ?? throw new ArgumentNullException(nameof(processingJobDirector));
        }

        /// <summary>The width and height, in pixels, of one tile in a stitched image.</summary>
        public const int TilePixels = 64;

        /// <summary>The stitch jobs asked for, in order.</summary>
        public IList<QueueStitchJobParameters> StitchJobs
        {
            get
            {
                lock (this.stitchJobs)
                {
                    return this.stitchJobs.ToList();
                }
            }
        }

        public bool IsReadyForStitching(ITileLayer tileLayer)
        {
            return tileLayer != null && tileLayer.HasAcquiredTiles;
        }

        public void QueueStitchAndAdjustAllJobs(IList<ITileLayer> tileLayers, string targetDirectory)
        {
            if (tileLayers == null)
            {
                throw new ArgumentNullException(nameof(tileLayers));
            }

            var files = new List<string>();
            foreach (var tileLayer in tileLayers)
            {
                var file = Path.Combine(targetDirectory, tileLayer.DisplayName + " (stitched).tif");
                this.QueueStitchJob(new QueueStitchJobParameters(tileLayer, null, file, false, true, false, true, true, true,
                    false, false, false, null, null, true));
                files.Add(file);
            }

            if (files.Count == 0)
            {
                return;
            }

            this.processingJobDirector.QueueJob(new ProcessingJob("Adjust stitched results", () => this.AdjustAll(files)));
        }

        private void AdjustAll(List<string> files)
        {
            var sizes = files.Select(f => this.openCV.GetImageSize(f)).ToList();
            var largest = new OpenCvSharp.Size(sizes.Max(s => s.Width), sizes.Max(s => s.Height));
            for (int i = 0; i < files.Count; i++)
            {
                if (sizes[i].Width != largest.Width || sizes[i].Height != largest.Height)
                {
                    this.openCV.BloatImage(files[i], largest);
                }
            }
        }

        public void QueueStitchJob(QueueStitchJobParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            lock (this.stitchJobs)
            {
                this.stitchJobs.Add(parameters);
            }

            if (!string.IsNullOrEmpty(parameters.OutputFileName) && parameters.TileLayer != null)
            {
                this.processingJobDirector.QueueJob(new ProcessingJob("Stitch " + parameters.TileLayer.DisplayName,
                    () => this.WriteStitchedImage(parameters.TileLayer, parameters.OutputFileName)));
            }
        }

        private void WriteStitchedImage(ITileLayer tileLayer, string file)
        {
            var directory = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            int width = (int)Math.Max(1L, (long)tileLayer.Columns) * TilePixels;
            int height = (int)Math.Max(1L, (long)tileLayer.Rows) * TilePixels;
            using (var image = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Color.FromArgb(128, 128, 128));
                }

                image.Save(file, ImageFormat.Tiff);
            }
        }
    }
}
