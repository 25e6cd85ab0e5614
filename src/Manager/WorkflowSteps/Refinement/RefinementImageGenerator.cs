/*
 * Renders image cutouts for refinement and makes thumbnails from them. GenerateRefinementImage
 * moves a stage-free rectangle into the current stage rotation and asks the viewer for that area
 * on the dispatcher. It blocks until the cutout returns, then writes the cutout to the given path,
 * replacing any existing file. GenerateThumbnail loads a saved image and returns a copy scaled
 * down to fit within 300 by 200 pixels.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using SystemInterface.IO;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement
{
    public class RefinementImageGenerator : IRefinementImageGenerator
    {
        private readonly IFile fileWrap;

        private readonly IDispatcherService dispatcherService;
        private readonly IViewerService viewerService;
        private readonly IMicroscopeManager microscopeManager;

        public RefinementImageGenerator(
            IFile fileWrap, 
            IDispatcherService dispatcherService, 
            IViewerService viewerService,
            IMicroscopeManager microscopeManager)
        {
            this.fileWrap = fileWrap;
            this.dispatcherService = dispatcherService;
            this.viewerService = viewerService;
            this.microscopeManager = microscopeManager;
        }

        public void GenerateRefinementImage(IRectanglePosition rectanglePosition, Length targetPixelSize, string filePath)
        {
            Point rotatedCenterPoint = new Point(rectanglePosition.X.Meters, rectanglePosition.Y.Meters);
            Matrix rotationMatrix = Matrix.Identity;
            // Rotating the center by minus the stage R moves it from the stage-free frame into the
            // current view; the rectangle angle below is reduced by the same amount.
            rotationMatrix.Rotate(-microscopeManager.CurrentStagePosition.R.Value.Degrees);
            rotatedCenterPoint = rotationMatrix.Transform(rotatedCenterPoint);

            FovRectangle updatedFov = new FovRectangle(
                Length.FromMeters(rotatedCenterPoint.X),
                Length.FromMeters(rotatedCenterPoint.Y),
                rectanglePosition.W,
                rectanglePosition.H,
                Angle.Empty, rectanglePosition.R - microscopeManager.CurrentStagePosition.R.Value);

            System.Drawing.Bitmap imageCutout = null;
            using AutoResetEvent cutoutWait = new AutoResetEvent(false);
            // The viewer is queried on the dispatcher. The finally block always signals, so the
            // wait below is released even if GetImageFromFov throws.
            dispatcherService.Invoke(() =>
            {
                try
                {
                    imageCutout = viewerService.GetImageFromFov(updatedFov, targetPixelSize);
                }
                finally
                {
                    cutoutWait.Set();
                }
            });
            // Blocks the calling thread until the dispatcher work has signalled.
            cutoutWait.WaitOne();

            if (fileWrap.Exists(filePath))
            {
                // The existing file is removed first, so the new cutout replaces it.
                fileWrap.Delete(filePath);
            }
            imageCutout.Save(filePath);
            // The bitmap is disposed only after saving; the caller gets a file, not an image.
            imageCutout.Dispose();
        }

        public System.Drawing.Bitmap GenerateThumbnail(string filePath)
        {
            // A missing file is reported as FileNotFoundException before the bitmap is opened.
            if (!fileWrap.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException($"Cannot generate a thumbnail for image at {filePath} as it doesn't exist.");
            }

            double maxWidth = 300;
            double maxHeight = 200;
            using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(filePath))
            {
                // try scaled by height
                double scale = 1.0;
                // Height is fitted first. Example: 600×400 gives a scale of 0.5, so 300×200, and
                // the width check then leaves it alone.
                if (image.Height > maxHeight)
                {
                    scale = maxHeight / image.Height;
                }

                // if that causes it to be to large, also scale by width
                double scaledWidth = image.Width * scale;
                // Example: 1200×150 keeps a scale of 1 from the height step, then width gives
                // 300/1200 = 0.25, so 300×37 after truncation.
                if (scaledWidth > maxWidth)
                {
                    scale *= maxWidth / scaledWidth;
                }

                // The size is truncated to int. Images already within bounds keep their size,
                // since scale stays 1. The returned copy outlives the disposed source, which
                // releases the file.
                return new System.Drawing.Bitmap(image, new System.Drawing.Size((int)(image.Width*scale), (int)(image.Height*scale)));
            }
        }
    }
}
