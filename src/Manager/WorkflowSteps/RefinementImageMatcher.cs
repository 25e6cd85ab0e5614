/*
 * Matches a pattern image against a search image through the image processing service and turns
 * the matched location into a physical offset from where the pattern region was placed.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces.Services;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class RefinementImageMatcher : IRefinementImageMatcher
    {
        private readonly IImageProcessingService imageProcessingService;

        public RefinementImageMatcher(IImageProcessingService imageProcessingService)
        {
            this.imageProcessingService = imageProcessingService;
        }

        public async Task<ImageMatchResult> MatchImagesAndFindOffset(string patternImageFile, 
                                                                   string searchImageFile,
                                                                   Size patternImageSize,
                                                                   IRectanglePosition patternImageRegion,
                                                                   Length targetPixelSize)
        {
            // Z is left null and the angle empty; the region's rotation is passed to the match
            // parameters separately.
            var patternImageLocation = new Position(patternImageRegion.X, patternImageRegion.Y, null, Angle.Empty);
            var parameters = new MatchImageParameters(searchImageFile, patternImageFile,
                patternImageLocation, patternImageRegion.R, targetPixelSize, patternImageSize.Width, patternImageSize.Height);
            var matchResult = await imageProcessingService.MatchImageAsync(parameters);
            // A failed match returns true with a zero offset, while a passed match returns false
            // with the measured offset.
            if (!matchResult.Passed)
            {
                return new ImageMatchResult(true, PhysicalOffset.Zero);
            }

            // Example: a pattern region at X of 2 mm matched at stage X of 2.5 mm gives an X
            // offset of 0.5 mm; the rotation offset is the matched R minus the region's R.
            var rotationCompensatedX = matchResult.MatchedLocation.StagePosition.X.Value - patternImageLocation.X.Value;
            var rotationCompensatedY = matchResult.MatchedLocation.StagePosition.Y.Value - patternImageLocation.Y.Value;
            return new ImageMatchResult(false, new PhysicalOffset(rotationCompensatedX, rotationCompensatedY, matchResult.MatchedLocation.R - patternImageRegion.R));
        }
    }
}
