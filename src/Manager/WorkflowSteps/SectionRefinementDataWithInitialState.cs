/*
 * Starts a section from a stored cutout offset and a given state instead of from image matching.
 * The section stays at its original placement, and the cutout is computed from the offset.
 * Initialize then draws the result annotations and writes the final images and thumbnail for those
 * placements.
 */
using System.Drawing;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces;

using SystemInterface.IO;

namespace Rendario.Applications.Perseus.Plugin
{
    namespace ArrayTomography.Plugin.Manager.WorkflowSteps
    {
        public class SectionRefinementDataWithInitialState : SectionRefinementData
        {
            /// <summary>
            /// Applied in the constructor and again at the end of Initialize.
            /// </summary>
            private readonly RefinementState initialState;

            public SectionRefinementDataWithInitialState(
                IRefinementAnnotationHandler refinementAnnotationHandler,
                Refinement.IRefinementImageFileHandler refinementImageFileHandler,
                ITileLayer previewImageLayer,
                Length targetPixelSize,
                Length cutoutWidth,
                Length cutoutHeight,
                Size cutoutResolution,
                PhysicalOffset originalCutoutOffset,

                IRefinementImageMatcher refinementImageMatcher,
                IRefinementCutoutRegionCalculatorFactory refinementCutoutRegionCalculatorFactory,
                IFile fileWrap,
                Refinement.IRefinementImageGenerator refinementImageGenerator,
                RefinementState initialState) : base(refinementAnnotationHandler, refinementImageFileHandler, previewImageLayer, targetPixelSize, cutoutWidth, cutoutHeight, cutoutResolution, refinementImageMatcher, refinementCutoutRegionCalculatorFactory, fileWrap, refinementImageGenerator)
            {
                // Must be set before GetOriginalCutoutFov, which reads it.
                OriginalCutoutOffset = originalCutoutOffset;
                FinalSectionPlacement = OriginalSectionPlacement;
                FinalCutoutPlacement = GetOriginalCutoutFov();
                this.initialState = initialState;
                // The base latest result state stays UnRefined here. So Restore on a section
                // created as marked for deletion returns to UnRefined unless the section has been
                // aligned or adjusted since.
                ChangeState(initialState);
            }

            public override void Initialize(bool hideLayer = true)
            {
                base.Initialize(true);
                // The preview layer is visible while the images are generated; afterwards it stays
                // visible only if hideLayer is false.
                previewImageLayer.Visible = true;
                RefinementAnnotationHandler.CreateFullSectionResult(FinalSectionPlacement);
                RefinementAnnotationHandler.CreateCutoutResult(FinalCutoutPlacement);
                SaveFinalImagesOut();
                RecreateResultThumbnail();
                previewImageLayer.Visible = !hideLayer;
                // Sends the initial state to the annotation handler again, after the result
                // annotations have been created.
                ChangeState(initialState);
            }

            /// <summary>
            /// Uses the same calculator inputs as the base class's cutout calculator and applies
            /// them to the original section placement.
            /// </summary>
            protected IRectanglePosition GetOriginalCutoutFov()
            {
                return refinementCutoutRegionCalculatorFactory.Create(
                    OriginalCutoutOffset,
                    RefinementAnnotationHandler.SectionStageRotation,
                    cutoutWidth,
                    cutoutHeight)
                    .GetCutoutPosition(OriginalSectionPlacement);
            }
        }
    }
}
