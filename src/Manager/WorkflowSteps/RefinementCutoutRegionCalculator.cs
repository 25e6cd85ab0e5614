/*
 * Computes where a fixed-size cutout rectangle sits on a section from the cutout's offset relative
 * to the section position. GetCutoutPosition rotates that offset by the section rectangle's
 * rotation, adds it to the section's X and Y, and adds the offset's own rotation to the section's
 * rotation.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class RefinementCutoutRegionCalculator : IRefinementCutoutRegionCalculator
    {
        private readonly PhysicalOffset cutoutOffset;
        private readonly Angle sectionStageRotation;
        private readonly Length cutoutWidth;
        private readonly Length cutoutHeight;

        public RefinementCutoutRegionCalculator(PhysicalOffset cutoutOffset,
                                                Angle sectionStageRotation,
                                                Length cutoutWidth,
                                                Length cutoutHeight)
        {
            this.cutoutOffset = cutoutOffset;
            this.sectionStageRotation = sectionStageRotation;
            this.cutoutWidth = cutoutWidth;
            this.cutoutHeight = cutoutHeight;
        }

        public IRectanglePosition GetCutoutPosition(IRectanglePosition wholeSectionPosition)
        {
            //begin by rotating the cutout offset into the camera space
            var cutoutStart = new System.Windows.Point(cutoutOffset.OffsetX.Meters, cutoutOffset.OffsetY.Meters);
            // Example: an offset of (1 mm, 0) with R of 90 degrees rotates to (0, 1 mm), so the
            // cutout sits 1 mm along Y from the section position.
            var rotatedCutoutStart = AddRotationToPoint(cutoutStart, wholeSectionPosition.R);
            var translatedCutoutX = Length.FromMeters(rotatedCutoutStart.X);
            var translatedCutoutY = Length.FromMeters(rotatedCutoutStart.Y);

            // Width and height come from the constructor rather than from the section rectangle.
            return new RectanglePosition(wholeSectionPosition.X + translatedCutoutX, wholeSectionPosition.Y + translatedCutoutY, cutoutWidth, cutoutHeight, wholeSectionPosition.R + cutoutOffset.OffsetR);
        }

        private System.Windows.Point AddRotationToPoint(System.Windows.Point pointToRotate, Angle rotation)
        {
            var rotationMatrix = System.Windows.Media.Matrix.Identity;
            rotationMatrix.Rotate(rotation.Degrees);
            return rotationMatrix.Transform(pointToRotate);
        }
    }
}
