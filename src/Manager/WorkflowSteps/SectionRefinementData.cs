/*
 * Holds one section's refinement. It aligns the section to a reference section by image matching,
 * keeps the resulting section and cutout placements, and runs a small state machine whose every
 * change is pushed to the annotation handler. AlignTo renders images of this section and matches
 * them in two passes against the reference's final images. It then draws the results and writes
 * this section's own final images, which later sections can in turn align against. Manual
 * adjustment copies the final placements into temporary ones that follow cutout drags until they
 * are saved or cancelled. Initialize must run before AlignTo.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces;

using SystemInterface.IO;

using Point = System.Windows.Point;

namespace Rendario.Applications.Perseus.Plugin
{
    namespace ArrayTomography.Plugin.Manager.WorkflowSteps
    {
        public class SectionRefinementData : ISectionRefinementData
        {
            /// <summary>
            /// Set only by Initialize; AlignTo throws while it is still false.
            /// </summary>
            private bool initialized;
            private readonly Refinement.IRefinementImageFileHandler refinementImageFileHandler;
            private readonly IRefinementImageMatcher refinementImageMatcher;
            protected readonly IRefinementCutoutRegionCalculatorFactory refinementCutoutRegionCalculatorFactory;
            private readonly Refinement.IRefinementImageGenerator refinementImageGenerator;
            private readonly IFile fileWrap;

            private readonly Length targetPixelSize;
            private readonly Size cutoutResolution;

            public Bitmap ResultThumbnail { get; private set; }
            public IRectanglePosition FinalCutoutPlacement { get; protected set; }
            public IRectanglePosition FinalSectionPlacement { get; protected set; }

            private RefinementState state;
            /// <summary>
            /// State that Restore returns to. Only the constructor, AlignTo, SaveAdjustment and
            /// Destroy update it; manual adjustment and deletion never do.
            /// </summary>
            private RefinementState latestRefinementResultState;
            protected readonly ITileLayer previewImageLayer;

            protected readonly Length cutoutWidth;
            protected readonly Length cutoutHeight;

            /// <summary>
            /// Read from the annotation handler at construction. AlignTo always starts from it, so
            /// repeated alignments do not pile offsets on top of each other.
            /// </summary>
            protected IRectanglePosition OriginalSectionPlacement;

            public Guid SectionLayerId => RefinementAnnotationHandler.SectionId;
            public string Name => RefinementAnnotationHandler.SectionName;

            public RefinementState State
            {
                get => state;
            }

            /// <summary>
            /// Cutout position relative to the section and an input to the cutout calculator.
            /// AlignTo copies it from the reference section and SaveAdjustment recomputes it.
            /// </summary>
            public PhysicalOffset OriginalCutoutOffset { get; protected set; }

            public event EventHandler Selected;

            protected readonly IRefinementAnnotationHandler RefinementAnnotationHandler;

            /// <summary>
            /// Remembered by AdjustPlacement so that CancelAdjustment can return to it.
            /// </summary>
            private RefinementState statePriorToManualAdjust;
            /// <summary>
            /// Working copies that every CutoutMoved event shifts during manual adjustment; they
            /// are null outside an adjustment.
            /// </summary>
            private IRectanglePosition manualAdjustedTempCutoutPlacement;
            private IRectanglePosition manualAdjustedTempSectionPlacement;

            public SectionRefinementData(
                IRefinementAnnotationHandler refinementAnnotationHandler,
                Refinement.IRefinementImageFileHandler refinementImageFileHandler,
                ITileLayer previewImageLayer,
                Length targetPixelSize,
                Length cutoutWidth,
                Length cutoutHeight,
                Size cutoutResolution,

                IRefinementImageMatcher refinementImageMatcher,
                IRefinementCutoutRegionCalculatorFactory refinementCutoutRegionCalculatorFactory,
                IFile fileWrap,
                Refinement.IRefinementImageGenerator refinementImageGenerator)
            {
                this.refinementImageFileHandler = refinementImageFileHandler;
                this.fileWrap = fileWrap;
                this.refinementImageGenerator = refinementImageGenerator;
                this.previewImageLayer = previewImageLayer;
                this.targetPixelSize = targetPixelSize;
                this.cutoutWidth = cutoutWidth;
                this.cutoutHeight = cutoutHeight;
                this.cutoutResolution = cutoutResolution;

                // Runs first so that stale images from an earlier use of the same file handler are
                // not reused by RecreateImageIfNeeded. It relies on the file handler being
                // assigned above.
                CleanCachedImages();
                RefinementAnnotationHandler = refinementAnnotationHandler;
                // Handler events are wired during construction, so they can arrive as soon as the
                // object exists.
                RefinementAnnotationHandler.CutoutMoved += RefinementAnnotationHandler_CutoutMoved;
                RefinementAnnotationHandler.SelectedByUser += (o, e) => Selected?.Invoke(this, EventArgs.Empty);
                OriginalSectionPlacement = refinementAnnotationHandler.GetOriginalSectionPlacement();
                this.refinementImageMatcher = refinementImageMatcher;
                this.refinementCutoutRegionCalculatorFactory = refinementCutoutRegionCalculatorFactory;
                initialized = false;
                // Goes through ChangeState so the annotation handler shows UnRefined from the
                // start.
                ChangeState(RefinementState.UnRefined);
                latestRefinementResultState = RefinementState.UnRefined;
            }

            /// <summary>
            /// Only sets the flag here; the hideLayer argument matters only in the derived class.
            /// </summary>
            public virtual void Initialize(bool hideLayer = true)
            {
                initialized = true;
            }

            /// <summary>
            /// Two-pass match. First the whole section is matched against the reference's final
            /// large image to get a rough offset. Then a cutout rendered at the rough position is
            /// matched against the reference's final small image to get a fine offset. For example,
            /// offsets (5, -2) and (0.3, 0.1) move the section by (5.3, -1.9) from its original
            /// placement, and the cutout is recomputed from that result.
            /// </summary>
            public async Task AlignTo(ISectionRefinementData sectionToAlignWith)
            {
                if (!initialized)
                {
                    throw new InvalidOperationException("Cannot align section " + RefinementAnnotationHandler.SectionName + " becuase it has not been initialized yet.");
                }

                try
                {
                    // Reuses the reference's cutout offset so the cutout sits at the same spot
                    // inside this section as it does in the reference.
                    OriginalCutoutOffset = sectionToAlignWith.OriginalCutoutOffset;
                    IRefinementCutoutRegionCalculator cutoutCalculator = CreateCutoutCalculator();
                    // The preview layer stays visible while images are generated and is hidden
                    // again in the finally block.
                    previewImageLayer.Visible = true;
                    ChangeState(RefinementState.UnRefined);
                    // Renders the unrefined section at its original placement into the file that
                    // the first match reads.
                    refinementImageGenerator.GenerateRefinementImage(OriginalSectionPlacement, targetPixelSize, refinementImageFileHandler.GetUnrefinedSectionImageFile());
                    var roughSectionMatch = await refinementImageMatcher.MatchImagesAndFindOffset(
                        refinementImageFileHandler.GetUnrefinedSectionImageFile(),
                        sectionToAlignWith.GetFinalLargeImageFile(),
                        cutoutResolution,
                        OriginalSectionPlacement,
                        targetPixelSize);

                    // A failed rough match moves nothing: the section keeps its original placement
                    // and the cutout is derived from it.
                    if (roughSectionMatch.MatchFailed)
                    {
                        ChangeState(RefinementState.FailedOnFull);
                        FinalSectionPlacement = OriginalSectionPlacement;
                        FinalCutoutPlacement = cutoutCalculator.GetCutoutPosition(OriginalSectionPlacement);
                        return;
                    }

                    PhysicalOffset roughOffset = roughSectionMatch.CalculatedOffset;
                    IRectanglePosition sectionWithRoughAlignment = OriginalSectionPlacement.ApplyOffset(roughOffset);
                    IRectanglePosition cutoutAfterRoughAlignment = cutoutCalculator.GetCutoutPosition(sectionWithRoughAlignment);
                    // Renders the cutout at the roughly aligned position; the second match
                    // measures the error that remains.
                    refinementImageGenerator.GenerateRefinementImage(cutoutAfterRoughAlignment, targetPixelSize, refinementImageFileHandler.GetOriginalCutoutImageFile());
                    var refinedCutoutMatch = await refinementImageMatcher.MatchImagesAndFindOffset(
                        refinementImageFileHandler.GetOriginalCutoutImageFile(),
                        sectionToAlignWith.GetFinalSmallImageFile(),
                        cutoutResolution,
                        cutoutAfterRoughAlignment,
                        targetPixelSize);

                    // A failed fine match keeps the rough alignment for both section and cutout.
                    if (refinedCutoutMatch.MatchFailed)
                    {
                        ChangeState(RefinementState.FailedOnCutout);
                        FinalSectionPlacement = sectionWithRoughAlignment;
                        FinalCutoutPlacement = cutoutAfterRoughAlignment;
                        return;
                    }

                    PhysicalOffset offsetAligningWithCutout = refinedCutoutMatch.CalculatedOffset;
                    // Both offsets are applied in order to the original placement. The cutout is
                    // then recomputed from the final section so it keeps the reference offset.
                    FinalSectionPlacement = OriginalSectionPlacement.ApplyOffset(roughOffset);
                    FinalSectionPlacement = FinalSectionPlacement.ApplyOffset(offsetAligningWithCutout);
                    FinalCutoutPlacement = cutoutCalculator.GetCutoutPosition(FinalSectionPlacement);
                    ChangeState(RefinementState.Refined);
                }
                finally
                {
                    // The finally block runs on success, on either failure and when a step throws.
                    // It draws results at the final placements, rewrites the final images, hides
                    // the preview, clears the reference's cached images and records the state for
                    // Restore.
                    RefinementAnnotationHandler.CreateFullSectionResult(FinalSectionPlacement);
                    RefinementAnnotationHandler.CreateCutoutResult(FinalCutoutPlacement);
                    SaveFinalImagesOut();
                    previewImageLayer.Visible = false;
                    // Clearing the reference's cache is harmless, because its GetFinal methods
                    // re-render any missing file on the next call.
                    sectionToAlignWith.CleanCachedImages();
                    latestRefinementResultState = state;
                }
            }

            /// <summary>
            /// Returns the refined section image path, rendering it from FinalSectionPlacement
            /// first if the file does not exist. Other sections call this when they use this
            /// section as their reference.
            /// </summary>
            public string GetFinalLargeImageFile()
            {
                string filename = refinementImageFileHandler.GetRefinedSectionImageFile();
                RecreateImageIfNeeded(filename, FinalSectionPlacement);
                return filename;
            }

            public string GetFinalSmallImageFile()
            {
                string filename = refinementImageFileHandler.GetRefinedCutoutImageFile();
                RecreateImageIfNeeded(filename, FinalCutoutPlacement);
                return filename;
            }

            public void ShowFullSectionResult() => RefinementAnnotationHandler.ShowFullSectionResult();
            public void HideFullSectionResult() => RefinementAnnotationHandler.HideFullSectionResult();
            public void ShowCutoutResult() => RefinementAnnotationHandler.ShowCutoutResult();
            public void HideCutoutResult() => RefinementAnnotationHandler.HideCutoutResult();

            /// <summary>
            /// Starts a manual adjustment from the current final placements and throws if one is
            /// already running. Edits go only to the temporary copies until SaveAdjustment.
            /// </summary>
            public void AdjustPlacement()
            {
                if (state == RefinementState.ManuallyAdjusting)
                {
                    throw new InvalidOperationException("Cannot adjust section placement as it is already being adjusted");
                }

                statePriorToManualAdjust = State;
                ChangeState(RefinementState.ManuallyAdjusting);
                manualAdjustedTempCutoutPlacement = FinalCutoutPlacement;
                manualAdjustedTempSectionPlacement = FinalSectionPlacement;
                RefinementAnnotationHandler.EnableCutoutEditing();
            }

            /// <summary>
            /// Drops the temporary placements and redraws the results from the unchanged final
            /// placements. It then returns to the state held before AdjustPlacement.
            /// </summary>
            public void CancelAdjustment()
            {
                if (state != RefinementState.ManuallyAdjusting)
                {
                    throw new InvalidOperationException("Cannot cancel adjustment as there is no adjustment currently in progress");
                }

                RefinementAnnotationHandler.StopEdit();
                manualAdjustedTempCutoutPlacement = null;
                manualAdjustedTempSectionPlacement = null;
                RefinementAnnotationHandler.CreateCutoutResult(FinalCutoutPlacement);
                RefinementAnnotationHandler.ShowCutoutResult();

                RefinementAnnotationHandler.CreateFullSectionResult(FinalSectionPlacement);
                ChangeState(statePriorToManualAdjust);
            }

            /// <summary>
            /// Ends the adjustment the same way CancelAdjustment does, keeping the final
            /// placements, but leaves the section in MarkedForDeletion. It is valid only during an
            /// adjustment.
            /// </summary>
            public void MarkForDeletion()
            {
                if (state != RefinementState.ManuallyAdjusting)
                {
                    throw new InvalidOperationException("Cannot mark this section for deletion as there is no adjustment currently in progress");
                }

                RefinementAnnotationHandler.StopEdit();
                manualAdjustedTempCutoutPlacement = null;
                manualAdjustedTempSectionPlacement = null;
                RefinementAnnotationHandler.CreateCutoutResult(FinalCutoutPlacement);
                RefinementAnnotationHandler.ShowCutoutResult();
                RefinementAnnotationHandler.CreateFullSectionResult(FinalSectionPlacement);

                ChangeState(RefinementState.MarkedForDeletion);
            }
            /// <summary>
            /// Returns to the latest result state, not to the state before the adjustment. For
            /// example, a section whose fine match failed comes back as FailedOnCutout.
            /// </summary>
            public void Restore()
            {
                if (state != RefinementState.MarkedForDeletion)
                {
                    throw new InvalidOperationException("Cannot restore this section as it is no marked for deletion");
                }

                ChangeState(latestRefinementResultState);
            }

            /// <summary>
            /// Commits the temporary placements as final. The result is always Refined, even if the
            /// automatic alignment had failed.
            /// </summary>
            public void SaveAdjustment()
            {
                if (state != RefinementState.ManuallyAdjusting)
                {
                    throw new InvalidOperationException("Cannot save adjustment as there is no adjustment currently in progress");
                }

                RefinementAnnotationHandler.StopEdit();
                FinalSectionPlacement = manualAdjustedTempSectionPlacement;
                FinalCutoutPlacement = manualAdjustedTempCutoutPlacement;
                RefinementAnnotationHandler.CreateCutoutResult(FinalCutoutPlacement);
                RefinementAnnotationHandler.ShowCutoutResult();

                RefinementAnnotationHandler.CreateFullSectionResult(FinalSectionPlacement);
                manualAdjustedTempCutoutPlacement = null;
                manualAdjustedTempSectionPlacement = null;
                ChangeState(RefinementState.Refined);
                latestRefinementResultState = RefinementState.Refined;
                // Recomputed so that later cutout calculations, and any section aligning against
                // this one, use the manually chosen cutout position.
                OriginalCutoutOffset = FinalSectionPlacement.CalculateOffset(FinalCutoutPlacement);
                // Rewrites the final images and thumbnail so they match the committed placements.
                SaveFinalImagesOut();
                previewImageLayer.Visible = true;
            }

            /// <summary>
            /// Removes the annotations, clears both placements and deletes cached images, then goes
            /// back to UnRefined in both the current and the latest result state.
            /// </summary>
            public void Destroy()
            {
                RefinementAnnotationHandler.Destroy();
                FinalCutoutPlacement = null;
                FinalSectionPlacement = null;
                CleanCachedImages();
                ChangeState(RefinementState.UnRefined);
                latestRefinementResultState = RefinementState.UnRefined;
            }

            /// <summary>
            /// Allowed only in the Refined state; the annotation handler carries out the apply.
            /// </summary>
            public void ApplyRefinement()
            {
                if (state != RefinementState.Refined)
                {
                    throw new InvalidOperationException("Cannot apply refinement result unless we are in the refined state.");
                }

                RefinementAnnotationHandler.ApplyRefinement();
            }

            /// <summary>
            /// Moves section and cutout together by the same offset, so dragging the cutout carries
            /// the whole section. For example, drags of (1, 0) and (0, 2) shift both by (1, 2).
            /// </summary>
            private void RefinementAnnotationHandler_CutoutMoved(object sender, PhysicalOffset movedOffset)
            {
                manualAdjustedTempSectionPlacement = manualAdjustedTempSectionPlacement.ApplyOffset(movedOffset);
                manualAdjustedTempCutoutPlacement = manualAdjustedTempCutoutPlacement.ApplyOffset(movedOffset);
            }

            /// <summary>
            /// Deletes the files the handler manages; the GetFinal methods regenerate their images
            /// on demand.
            /// </summary>
            public void CleanCachedImages()
            {
                refinementImageFileHandler.DeleteFiles();
            }

            /// <summary>
            /// Every state change goes through here so the annotation handler always displays the
            /// current state.
            /// </summary>
            protected void ChangeState(RefinementState newState)
            {
                state = newState;
                RefinementAnnotationHandler.UpdateState(State);
            }

            /// <summary>
            /// Rotates about the origin (0, 0), not about a section centre. For example, (1, 0)
            /// turned by 90 degrees comes out near (0, 1).
            /// </summary>
            protected Point AddRotationToPoint(Point pointToRotate, double rotationDegrees)
            {
                System.Windows.Media.Matrix matrix = System.Windows.Media.Matrix.Identity;
                matrix.Rotate(rotationDegrees);
                return matrix.Transform(pointToRotate);
            }

            /// <summary>
            /// Builds a new calculator on each call from the current OriginalCutoutOffset, the
            /// stage rotation and the cutout size, so later offset changes take effect.
            /// </summary>
            private IRefinementCutoutRegionCalculator CreateCutoutCalculator()
            {
                return refinementCutoutRegionCalculatorFactory.Create(
                    OriginalCutoutOffset,
                    RefinementAnnotationHandler.SectionStageRotation,
                    cutoutWidth,
                    cutoutHeight);
            }

            /// <summary>
            /// Renders only when the file is missing; an existing file is reused even if the
            /// placement has changed since. That is why SaveFinalImagesOut deletes the files first.
            /// </summary>
            private void RecreateImageIfNeeded(string file, IRectanglePosition rectanglePosition)
            {
                if (!fileWrap.Exists(file))
                {
                    previewImageLayer.Visible = true;
                    refinementImageGenerator.GenerateRefinementImage(rectanglePosition, targetPixelSize, file);
                    previewImageLayer.Visible = false;
                }
            }

            protected void RecreateResultThumbnail()
            {
                 ResultThumbnail = refinementImageGenerator.GenerateThumbnail(GetFinalSmallImageFile());
            }

            /// <summary>
            /// Deletes the cached files first so both final images are rendered from the current
            /// placements. The thumbnail is then built from the small image.
            /// </summary>
            protected void SaveFinalImagesOut()
            {
                refinementImageFileHandler.DeleteFiles();
                _ = GetFinalLargeImageFile();
                _ = GetFinalSmallImageFile();
                RecreateResultThumbnail();
            }
        }
    }
}
