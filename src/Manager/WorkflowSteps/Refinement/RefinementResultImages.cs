/*
 * Event data pairing a refinement's target image with its result image as WPF BitmapSource
 * objects; both are set only through the constructor.
 */
using System;
using System.Windows.Media.Imaging;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement
{
    public class RefinementResultImages : EventArgs
    {
        public BitmapSource TargetImage { get; private set; }

        public BitmapSource ResultImage { get; private set; }

        public RefinementResultImages(BitmapSource targetImage, BitmapSource resultImage)
        {
            this.TargetImage = targetImage;
            this.ResultImage = resultImage;
        }
    }
}
