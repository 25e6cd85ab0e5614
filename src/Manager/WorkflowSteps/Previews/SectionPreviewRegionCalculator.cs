/*
 * Converts between section regions and preview placements using WPF rotation matrices. Each method
 * first gets the section's region with the current stage rotation ignored, then works in plain
 * meters and degrees. CalculatePreviewOffsetFromSection measures an existing preview against its
 * section. CalculateSectionPreviewLocationWithOffset applies such an offset to another section
 * under the current stage rotation. With a zero offset it gives the same result as
 * CalculateSectionPreviewLocation.
 */
using System.Windows;
using System.Windows.Media;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews
{
    public class SectionPreviewRegionCalculator : ISectionPreviewRegionCalculator
    {
        private readonly IArrayTomoLayerHelper arrayTomoLayerHelper;
        private readonly IMicroscopeManager activeMicroscopeManager;

        public SectionPreviewRegionCalculator(IArrayTomoLayerHelper arrayTomoLayerHelper, IMicroscopeManager activeMicroscopeManager)
        {
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            this.activeMicroscopeManager = activeMicroscopeManager;
        }

        public ISectionPreviewCreationParameters CalculateSectionPreviewLocation(IAnnotationLayer section)
        {
            // The region's Angle rotates its center about the origin, and RotationAngle is the
            // rectangle's own tilt.
            FovRectangle sectionRegion = arrayTomoLayerHelper.GetTransformedSectionRegionIgnoringCurrentStageR(section);

            Point rotatedCenterPoint = new Point(sectionRegion.X.Meters, sectionRegion.Y.Meters);
            double angleDegrees = sectionRegion.Angle.Degrees;

            // Example: a region Angle of 30° with the stage at 10° gives 20°, so the center is
            // rotated 20° about the origin to match the current stage.
            Angle offsetAngle = Angle.FromDegrees(angleDegrees - activeMicroscopeManager.CurrentStagePosition.R.Value.Degrees);
            Matrix rotationMatrix = Matrix.Identity;
            rotationMatrix.Rotate(offsetAngle.Degrees);
            rotatedCenterPoint = rotationMatrix.Transform(rotatedCenterPoint);

            Length? x = Length.FromMeters(rotatedCenterPoint.X);
            Length? y = Length.FromMeters(rotatedCenterPoint.Y);
            Length? z = null;
            // The preview position records the current stage rotation, which is the same R that
            // CalculatePreviewOffsetFromSection later reads back from the preview origin.
            Angle? r = activeMicroscopeManager.CurrentStagePosition.R.Value;
            Angle? t = null;
            Angle? b = null;
            Position newSectionPreviewCenter = new Position(x, y, z, r, t, b);

            // Example continued: with a RotationAngle of 5°, the scan rotation is 20° + 5° = 25°.
            Angle scanRotation = Angle.FromDegrees(offsetAngle.Degrees + sectionRegion.RotationAngle.Degrees);

            return new SectionPreviewCreationParameters(
                newSectionPreviewCenter,
                scanRotation,
                sectionRegion.Width.ToBaseType(),
                sectionRegion.Height.ToBaseType());
        }


        public ISectionPreviewOffsetWithoutStageR CalculatePreviewOffsetFromSection(ITileLayer previewTileSet, IAnnotationLayer associatedSection)
        {
            // Both centers are brought into one stage-free frame: the preview by its own origin R
            // and the section by its region Angle.
            FovRectangle sectionRegion = arrayTomoLayerHelper.GetTransformedSectionRegionIgnoringCurrentStageR(associatedSection);

            Point previewCenter = ApplyRotation(
                previewTileSet.Origin.R.Value.Degrees,
                new Point(previewTileSet.Origin.X.Value.Meters, previewTileSet.Origin.Y.Value.Meters));
            Point sectionCenter = ApplyRotation(
                sectionRegion.Angle.Degrees,
                new Point(sectionRegion.X.Meters, sectionRegion.Y.Meters));

            double centerOffsetX = previewCenter.X - sectionCenter.X;
            double centerOffsetY = previewCenter.Y - sectionCenter.Y;

            // Rotating the difference by minus the section's tilt expresses it along the section's
            // own axes, so the offset stays valid for sections with other tilts.
            Point rotationFixedOffset = ApplyRotation(
                -sectionRegion.RotationAngle.Degrees,
                new Point(centerOffsetX, centerOffsetY));

            // Total preview angle minus total section angle. Example: a preview scan of 25° at R
            // 10° against a section with Angle 30° and RotationAngle 5° gives 0°.
            double offsetAngle = previewTileSet.ScanRotation.Degrees + previewTileSet.Origin.R.Value.Degrees
                - (sectionRegion.Angle.Degrees + sectionRegion.RotationAngle.Degrees);

            return new SectionPreviewOffsetWithoutStageR(
                Length.FromMeters(rotationFixedOffset.X), 
                Length.FromMeters(rotationFixedOffset.Y), 
                Angle.FromDegrees(offsetAngle));
        }

        public ISectionPreviewCreationParameters CalculateSectionPreviewLocationWithOffset(IAnnotationLayer section, ISectionPreviewOffsetWithoutStageR offset)
        {
            FovRectangle sectionRegion = arrayTomoLayerHelper.GetTransformedSectionRegionIgnoringCurrentStageR(section);

            // Inverse of CalculatePreviewOffsetFromSection: start from the section center in the
            // stage-free frame and add the offset there.
            Point preRotSectionCenter = ApplyRotation(
                sectionRegion.Angle.Degrees,
                new Point(sectionRegion.X.Meters, sectionRegion.Y.Meters));
            Point preRotCenter = new Point(preRotSectionCenter.X + offset.X.Meters, preRotSectionCenter.Y + offset.Y.Meters);
            // Rotating about the section center by its tilt undoes the minus-tilt rotation that
            // was used when the offset was measured.
            preRotCenter = ApplyRotationAt(sectionRegion.RotationAngle.Degrees, preRotCenter, preRotSectionCenter);

            // Only now is the point moved into the frame of the current stage rotation, about the
            // origin.
            Point center = ApplyRotation(
                -activeMicroscopeManager.CurrentStagePosition.R.Value.Degrees,
                preRotCenter);

            // Example: a RotationAngle of 5°, an Angle of 30°, an offset R of 0° and a stage at
            // 10° give 25°, which equals CalculateSectionPreviewLocation's result for the same
            // section.
            double angle = sectionRegion.RotationAngle.Degrees + sectionRegion.Angle.Degrees + offset.R.Degrees - activeMicroscopeManager.CurrentStagePosition.R.Value.Degrees;

            Position newSectionPreviewCenter = new Position(
                Length.FromMeters(center.X),
                Length.FromMeters(center.Y),
                null,
                activeMicroscopeManager.CurrentStagePosition.R.Value,
                null,
                null
                );

            return new SectionPreviewCreationParameters(
                newSectionPreviewCenter,
                Angle.FromDegrees(angle),
                sectionRegion.Width.ToBaseType(),
                sectionRegion.Height.ToBaseType());
        }

        /// <summary>
        /// Rotates about the origin (0,0), not about the point itself.
        /// </summary>
        private Point ApplyRotation(double rotationDegrees, Point point)
        {
            Matrix rotationMatrix = Matrix.Identity;
            rotationMatrix.Rotate(rotationDegrees);
            return rotationMatrix.Transform(point);
        }

        /// <summary>
        /// Rotates the point about rotatePoint instead of about the origin.
        /// </summary>
        private Point ApplyRotationAt(double rotationDegrees, Point point, Point rotatePoint)
        {
            Matrix rotationMatrix = Matrix.Identity;
            rotationMatrix.RotateAt(rotationDegrees, rotatePoint.X, rotatePoint.Y);
            return rotationMatrix.Transform(point);
        }
    }
}
