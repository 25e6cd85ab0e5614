/*
 * Drives the "Position Refinement" workflow step, which lines every found section up against a
 * template image cut from the first section. GrabPatternImage turns the user's dragged viewer
 * region into an offset and size within the first section, caches that geometry, and builds one
 * refinement result per section through CreateAllSectionRefinementDataFromCutoutTemplate.
 * RunRefinement then aligns the sections in list order, each against the most recent successful
 * one, while unrelated layers are hidden. The user can adjust sections by hand, mark them for
 * deletion or restore them. ApplyRefinementResults deletes the marked layers, applies the
 * successful results and advances the workflow. ResetRefinement discards the result list and the
 * preview group, and with wipeImage true also clears the cached template geometry and the deletion
 * marks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Common.Extensions;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class SectionRefinementStep : ArrayTomoWorkflowStep
    {
        private readonly ISectionRefinementFactory sectionRefinementFactory;
        private readonly IViewerInteractionService viewerInteractionService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IImageDataService imageDataService;
        private readonly IDispatcherService dispatcherService;
        private readonly ISelectionService selectionService;
        private readonly IRefinementPositioningService refinementPositioningService;
        private readonly IMicroscopeManager microscopeManager;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;

        /// <summary>
        /// True only while GrabPatternImage runs, so RequestLeaveStep can refuse any direction
        /// except Previous during template definition.
        /// </summary>
        private bool inProcessOfDefiningRefinementTemplate;
        /// <summary>
        /// Replaced at the start of each RefineStartingAt run; StopRefinement cancels it, and the
        /// loop checks it only between sections.
        /// </summary>
        private CancellationTokenSource refinementCancellationSource;

        /// <summary>
        /// Template geometry captured by GrabPatternImage and passed to every factory call in
        /// CreateAllSectionRefinementDataFromCutoutTemplate. It is kept when ResetRefinement runs
        /// with wipeImage false, so the results can be rebuilt without a new drag.
        /// </summary>
        private Length cachedOriginalCutoutWidth;
        private Length cachedOriginalCutoutHeight;
        private Length cachedOriginalCutoutPixelSize;
        private System.Drawing.Size cachedOriginalCutoutResolution;
        private PhysicalOffset cachedOriginalCutoutOffset;

        /// <summary>
        /// Guids of the layers HideAllOtherLayers actually hid, so ShowAllOtherLayers turns back on
        /// only those and leaves layers the user had already hidden as they were.
        /// </summary>
        private readonly HashSet<Guid> visibleLayerGroupsPriorToRefinementRun;
        /// <summary>
        /// Maps each section's annotation layer to its preview tile layer. It is rebuilt in
        /// OnStepSelected, and sections without a resolvable tile layer are left out.
        /// </summary>
        private readonly Dictionary<IAnnotationLayer, ITileLayer> previewLUT;
        /// <summary>
        /// Layer guids of the sections marked for deletion. It survives ResetRefinement(false), so
        /// a rebuild recreates those sections in the marked state, and ApplyRefinementResults
        /// deletes their layers.
        /// </summary>
        private HashSet<Guid> sectionIdsToBeDeleted;

        /// <summary>
        /// One entry per found section, in FoundSections order. Indices into it back
        /// CurrentRefinementResultImageIndex, so its order must match the sections.
        /// </summary>
        private List<ISectionRefinementData> refinedSectionResults = new List<ISectionRefinementData>();

        public SectionRefinementStep(IArrayTomoWorkflow workflow,
            ISectionRefinementFactory sectionRefinementFactory,
            IViewerInteractionService viewerInteractionService,
            ILayersManagerService layersManagerService,
            IImageDataService imageDataService,
            IDispatcherService dispatcherService,
            IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService,
            IArrayTomoLayerHelper arrayTomoLayerHelper,
            IDialogService dialogService,
            IDialogFactoryService dialogFactoryService,
            IArrayTomoCleanUpService arrayTomoCleanUpService,
            ISelectionService selectionService,
            IATLoggingService loggingService,
            IRefinementPositioningService refinementPositioningService,
            IMicroscopeManager microscopeManager)
            : base(name: "Position Refinement",
                workflow: workflow,
                arrayTomoLayerHelper: arrayTomoLayerHelper,
                dialogService: dialogService,
                dialogFactoryService: dialogFactoryService,
                arrayTomoCleanUpService: arrayTomoCleanUpService,
                loggingService: loggingService)
        {
            this.sectionRefinementFactory = sectionRefinementFactory;
            this.viewerInteractionService = viewerInteractionService;
            this.layersManagerService = layersManagerService;
            this.imageDataService = imageDataService;
            this.dispatcherService = dispatcherService;
            this.selectionService = selectionService;
            this.refinementPositioningService = refinementPositioningService;
            this.microscopeManager = microscopeManager;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;

            // Keeps SelectedRefinementSection in step with the viewer selection; see the handler
            // for when the selection is cleared.
            selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;

            // Closing the workflow clears all results, the preview group and the cached template.
            workflow.WorkflowClosed += (o, e) => ResetRefinement(wipeImage: true);

            visibleLayerGroupsPriorToRefinementRun = new HashSet<Guid>();
            previewLUT = new Dictionary<IAnnotationLayer, ITileLayer>();
            sectionIdsToBeDeleted = new HashSet<Guid>();

            // Nothing in this class sets IsCompleted afterwards, so the step reports itself
            // complete whether or not refinement has run.
            IsCompleted = true;
        }

        /// <summary>
        /// Clears SelectedRefinementSection when the newly selected layer is not an annotation
        /// layer, or is neither in the refinement preview group nor among the found sections. A
        /// null current layer or a missing preview group leaves the selection untouched.
        /// </summary>
        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            if (selectionService.CurrentLayer == null)
            {
                return;
            }

            if (workflow.ATSectionRefinementPreviewGroup == null)
            {
                return;
            }

            if (!(selectionService.CurrentLayer is IAnnotationLayer annotationLayer))
            {
                SelectedRefinementSection = null;
                return;
            }

            if (!workflow.ATSectionRefinementPreviewGroup.Layers.Contains(annotationLayer) &&
                !workflow.FoundSections.Contains(annotationLayer))
            {
                SelectedRefinementSection = null;
            }
        }

        #region Exposed Properties and Events

        public override bool SkipStep => workflow.SkipRefinementProcess;

        #endregion

        #region Base Step Methods

        /// <summary>
        /// Blocks leaving in any direction but Previous while a template is being defined. Once
        /// refinement has run, it asks for confirmation because leaving discards the results.
        /// Moving Next resets right away; any direction also resets in OnStepLeft.
        /// </summary>
        public override bool RequestLeaveStep(WorkflowStepDirection direction)
        {
            if (direction != WorkflowStepDirection.Previous && inProcessOfDefiningRefinementTemplate)
            {
                return false;
            }

            if (RefinementHasRun)
            {
                var result = dialogService.ShowMessage(title: "Confirm Leave Step",
                    message: "Leaving this workflow step will delete any refinement results. Are you sure you wish to proceed?",
                    buttonPreset: MessageDialog.ButtonPreset.YesNo,
                    icon: MessageDialog.DialogIcon.Warning);

                if(result != MessageDialog.Result.Yes)
                {
                    return false;
                }
            }

            // Moving Next wipes the results here, before OnStepLeft resets again, so leaving
            // forward clears state twice; the second reset runs on an already empty list.
            if (direction == WorkflowStepDirection.Next)
            {
                ResetRefinement(wipeImage: true);
            }

            return true;
        }

        protected override void OnStepLeft()
        {
            base.OnStepLeft();
            ResetRefinement(wipeImage: true);
        }

        /// <summary>
        /// Locks every found section and rebuilds previewLUT from the workflow's section-to-preview
        /// guid map. It then resets fully, so entering the step always starts with no template and
        /// no results.
        /// </summary>
        protected override void OnStepSelected()
        {
            base.OnStepSelected();

            if (workflow.FoundSections.Count > 0)
            {
                workflow.FoundSections.ForEach(x => arrayTomoLayerHelper.LockSection(x));
            }

            previewLUT.Clear();

            var sectionToPreviewGuidDict = workflow.GetSectionPreviewLUT();

            foreach (var annotationLayer in sectionToPreviewGuidDict.Keys)
            {
                if (layersManagerService.FindLayer(sectionToPreviewGuidDict[annotationLayer]) is ITileLayer tileLayer)
                {
                    previewLUT.Add(annotationLayer, tileLayer);
                }
            }

            ResetRefinement(wipeImage: true);
        }

        #endregion


        /// <summary>
        /// Centers the viewer on the first found section so the user can drag the template region
        /// from it; failures are reported rather than thrown.
        /// </summary>
        public void BringViewToFirstSection()
        {
            try
            {
                if (workflow.FoundSections.Count > 0)
                {
                    arrayTomoLayerHelper.CenterViewOnSection(workflow.FoundSections.First());
                }
            }
            catch (Exception e)
            {
                ReportAndShowError("Error occurred trying to bring view to first section.", e);
            }
        }

        /// <summary>
        /// Asks the user to drag a region in the viewer, confirms the discarding of earlier
        /// results, and converts the drag into a rotated offset from the first section's center. It
        /// then caches the cutout geometry and pixel size, rebuilds all results and shows the first
        /// section's thumbnail as the template image. The finally block always clears the
        /// in-progress flag, even on cancel or error.
        /// </summary>
        public async Task GrabPatternImage()
        {
            inProcessOfDefiningRefinementTemplate = true;

            try
            {
                var imageFromViewerRegionDetails =
                    await viewerInteractionService.RequestImageFromAreaSelection(4096);

                if (imageFromViewerRegionDetails.Canceled)
                {
                    return;
                }

                var dragData = imageFromViewerRegionDetails.DragData;

                if (RefinementHasRun)
                {
                    var result = dialogService.ShowMessage(title: "Refinement Reset Warning",
                        message: "Re-creating the refinement pattern image will result in clearing all previous refinement results.\n\nAre you sure you wish to proceed?",
                        buttonPreset: MessageDialog.ButtonPreset.YesNo,
                        icon: MessageDialog.DialogIcon.Warning);

                    if (result != MessageDialog.Result.Yes)
                    {
                        return;
                    }
                }

                // Resets with wipeImage true before rebuilding, so earlier deletion marks and the
                // old template geometry are cleared too.
                ResetRefinement(true);

                var firstSection = workflow.FoundSections.First();
                var sectionToPreviewGuidDict = workflow.GetSectionPreviewLUT();

                if (!sectionToPreviewGuidDict.ContainsKey(firstSection))
                {
                    throw new KeyNotFoundException("Could not find preview image associated with first section.");
                }

                var layerGuid = sectionToPreviewGuidDict[firstSection];
                var layer = layersManagerService.FindLayer(layerGuid) as ITileLayer;

                if (layer == null)
                {
                    throw new LayerNotFoundException(layerGuid);
                }

                //First Section Region is not yet rotated by stage r
                var sectionRegion = refinementPositioningService.GetTransformedSectionRegionWithAnyStageRotationRemoved(firstSection);

                //Furthermore, drag data is not yet rotated be stage rotation and viewer rotation needs to be properly incorporated
                var dragCenter = new System.Windows.Point(dragData.X, dragData.Y);

                // Rotates the drag center by the current stage angle so it shares the frame of the
                // section region, which has stage rotation removed.
                var stageRotationMatrix = System.Windows.Media.Matrix.Identity;
                stageRotationMatrix.Rotate(microscopeManager.CurrentStagePosition.R.Value.Degrees);
                dragCenter = stageRotationMatrix.Transform(dragCenter);

                // Offset of the drag center from the section region's X/Y, rotated by minus the
                // section angle into the section's own axes. A section turned 90° with the drag 1
                // mm along world X ends up with an offset on the section's Y axis.
                var offsetX = dragCenter.X - sectionRegion.X.Meters;
                var offsetY = dragCenter.Y - sectionRegion.Y.Meters;

                var offsetCenter = new System.Windows.Point(offsetX, offsetY);
                var rotation = System.Windows.Media.Matrix.Identity;
                rotation.Rotate(-sectionRegion.R.Degrees);
                var physicalOffsetCenterRotated = rotation.Transform(offsetCenter);

                var offsetXRotated = Length.FromMeters(physicalOffsetCenterRotated.X);
                var offsetYRotated = Length.FromMeters(physicalOffsetCenterRotated.Y);

                var width = dragData.Width;
                var height = dragData.Height;
                // Template rotation relative to the section: viewer rotation plus stage rotation
                // minus section rotation. For example, 0° + 10° − 30° gives −20°.
                var r = dragData.ViewerRotation + microscopeManager.CurrentStagePosition.R.Value - sectionRegion.R;

                var offsetFromFirstSection = new PhysicalOffset(offsetXRotated, offsetYRotated, r);

                // Warns when the cutout edge nearest the section center lies outside half the
                // section size. Example: section width 2 mm, cutout width 0.5 mm, offsetX 1.5 mm
                // gives 1.5 − 0.25 = 1.25 > 1.0, so the warning appears. At 1.0 mm, 0.75 ≤ 1.0
                // passes.
                if (Math.Abs(offsetFromFirstSection.OffsetX.Meters) - width.Meters / 2 > sectionRegion.W.Meters / 2 ||
                    Math.Abs(offsetFromFirstSection.OffsetY.Meters) - height.Meters / 2 > sectionRegion.H.Meters / 2)
                {
                    var result = dialogService.ShowMessage(title: "Large Offset Warning",
                        message: "The offset of the Refinement Template Image from the first section was very large. If the Refinement Template Image is not taken from the first section refinement will fail.\n\nAre you sure you selected a region from within the first section?",
                        buttonPreset: MessageDialog.ButtonPreset.YesNoCancel,
                        icon: MessageDialog.DialogIcon.Warning);

                    // Both No and Cancel abort, leaving the results already cleared by the earlier
                    // ResetRefinement.
                    if (result != MessageDialog.Result.Yes)
                    {
                        return;
                    }
                }

                cachedOriginalCutoutWidth = width;
                cachedOriginalCutoutHeight = height;
                cachedOriginalCutoutOffset = offsetFromFirstSection;
                cachedOriginalCutoutResolution = imageFromViewerRegionDetails.Image.Size;

                // Starts from the pixel width of the first section's preview pyramid. It then
                // scales by the length of the unit X vector after the section transform, e.g.
                // (0,0),(1,0) mapped to (10,10),(13,14) gives length 5, so the pixel size is
                // multiplied by 5.
                var basePixelSize = imageDataService.GetPyramidForLayer(layer.Guid).PixelSize.Width.ToBaseType();

                var pointZero = new System.Windows.Point(0, 0);
                var pointOne = new System.Windows.Point(1, 0);
                var diffPoints = new[] { pointZero, pointOne };

                firstSection.Transform.Transform(diffPoints);

                var len = Math.Sqrt(Math.Pow(diffPoints[1].X - diffPoints[0].X, 2) + Math.Pow(diffPoints[1].Y - diffPoints[0].Y, 2));

                basePixelSize *= len;

                //The pixel size must be in pixels relative to screen since we are dragging events from the view
                cachedOriginalCutoutPixelSize = basePixelSize;

                // Builds results from the freshly cached geometry. The thumbnail comes from the
                // result created as the initial fixed section, found here by its runtime type.
                CreateAllSectionRefinementDataFromCutoutTemplate();

                var firstSectionRefinementData = refinedSectionResults.First(x => x is SectionRefinementDataWithInitialState);

                // The template image is a WPF bitmap bound by the view, so it is assigned through
                // the dispatcher.
                CallOnUIThread(() => RefinementTemplateImage = BitmapToImageSource(firstSectionRefinementData.ResultThumbnail));
            }
            catch (Exception e)
            {
                ReportAndShowError("Error occurred trying to generate the refinement template image.", e);
            }
            finally
            {
                inProcessOfDefiningRefinementTemplate = false;
            }
        }

        /// <summary>
        /// With a single result there is nothing to align against, so progress is set to 1 at once.
        /// Otherwise it hides unrelated layers and previews, then walks the results in order.
        /// Marked sections are prepared for deletion. The last Refined section before the first
        /// non-Refined one becomes the anchor. Every later non-marked section is queued, including
        /// ones already Refined. Visibility is restored in finally.
        /// </summary>
        public async Task RunRefinement()
        {
            if (refinedSectionResults.Count == 1)
            {
                //Since there is no need to do any actual refinement lets just mark the progress as complete and exit
                RefinementProgress = 1;
                return;
            }

            try
            {
                HideAllOtherLayers();
                previewLUT.Values.ToList().ForEach(x => x.Visible = false);

                ISectionRefinementData initialSectionData = null;
                //We should have the first section already refined with guaranteed alignment to the grafted bitmap source.
                var orderedSectionRefinementData = new Queue<ISectionRefinementData>();

                ISectionRefinementData previouslyRefinedSection = null;
                
                foreach (var sectionRefinementData in refinedSectionResults)
                {
                    //If the sections is meant to be deleted just set it up so that it will be deleted in when the refinement results are processed
                    if (sectionRefinementData.State == RefinementState.MarkedForDeletion)
                    {
                        sectionRefinementData.Initialize(true);
                        sectionRefinementData.ShowCutoutResult();
                        continue;
                    }

                    if (initialSectionData != null)
                    {
                        orderedSectionRefinementData.Enqueue(sectionRefinementData);
                        continue;
                    }

                    // Only the leading run of Refined sections is tracked; the last of them
                    // becomes the anchor. For states [Refined, Refined, UnRefined, …] the anchor
                    // is the second section.
                    if (sectionRefinementData.State == RefinementState.Refined)
                    {
                        previouslyRefinedSection = sectionRefinementData;
                    }

                    else
                    {
                        // The first non-Refined, non-deleted section has no Refined section before
                        // it, so no alignment is possible and the run stops with an error dialog.
                        if (previouslyRefinedSection == null)
                        {
                            dialogService.ShowMessage("Refinement Error", $"Failed to have initially refined section. Please define a new refinement template image and try again.", MessageDialog.ButtonPreset.OK, MessageDialog.DialogIcon.Error);
                            return;
                        }

                        initialSectionData = previouslyRefinedSection;
                        orderedSectionRefinementData.Enqueue(sectionRefinementData);
                    }
                }

                // every section is refined or marked for deletion already: nothing is left to refine
                if (initialSectionData != null)
                {
                    await RefineStartingAt(initialSectionData, orderedSectionRefinementData);
                }
            }
            finally
            {
                ShowAllOtherLayers();
                previewLUT.Values.ToList().ForEach(x => x.Visible = true);
            }
        }

        /// <summary>
        /// Aligns queued sections one by one, each against the most recent section that reached
        /// Refined. A failed section therefore never becomes the reference for the next one.
        /// RefinementHasRun is set before the loop, so even a cancelled run counts as having run.
        /// Failed sections are listed in a dialog at the end.
        /// </summary>
        private async Task RefineStartingAt(ISectionRefinementData sectionRefinementDataToStartAt, Queue<ISectionRefinementData> refinementQueue)
        {
            try
            {
                RefinementProgress = 0;
                refinementCancellationSource = new CancellationTokenSource();
                RefinementIsRunning = true;
                RefinementHasRun = true;

                var latestRefinedSection = sectionRefinementDataToStartAt;

                //Sanity check that the fixed starting section is fixed to whatever layer is underneath
                latestRefinedSection.Initialize(hideLayer: true);
                latestRefinedSection.ShowCutoutResult();

                while (refinementQueue.Any())
                {
                    // Cancellation is checked only before each dequeue, so the section being
                    // aligned finishes first.
                    if (refinementCancellationSource.IsCancellationRequested)
                    {
                        break;
                    }

                    var sectionToRefine = refinementQueue.Dequeue();

                    sectionToRefine.Initialize(true);
                    await sectionToRefine.AlignTo(latestRefinedSection);

                    sectionToRefine.ShowCutoutResult();

                    if (sectionToRefine.State == RefinementState.Refined)
                    {
                        latestRefinedSection = sectionToRefine;
                    }

                    // Moves the shown result to the section just processed. Progress is the share
                    // of results not UnRefined; e.g. 4 of 10 gives 0.4.
                    CurrentRefinementResultImageIndex = refinedSectionResults.IndexOf(sectionToRefine);
                    RefinementProgress = refinedSectionResults.Count(x => x.State != RefinementState.UnRefined) / (double)refinedSectionResults.Count;
                }

                // Both failure states count, whether the section failed on the cutout or on the
                // full image.
                var failedRefinementSections = refinedSectionResults.Where(x => x.State == RefinementState.FailedOnCutout || x.State == RefinementState.FailedOnFull).ToList();

                if (failedRefinementSections.Any())
                {
                    var message = "The following sections failed to refine their positioning: \n\n";
                    failedRefinementSections.ForEach(x => message += (x.Name + '\n'));
                    message += "\nPlease adjust all failed sections to ensure proper placement.";

                    dialogService.ShowMessage("Failed Sections", message, MessageDialog.ButtonPreset.OK,
                        MessageDialog.DialogIcon.Warning);
                }
            }
            finally
            {
                RefinementIsRunning = false;
            }
        }

        /// <summary>
        /// Starts manual adjustment of the result currently shown, using
        /// CurrentRefinementResultImageIndex as the index into refinedSectionResults.
        /// </summary>
        public void AdjustSectionPlacement()
        {
            var sectionToAdjust = refinedSectionResults[CurrentRefinementResultImageIndex];

            AdjustSectionPlacement(sectionToAdjust);
        }

        /// <summary>
        /// Commits the manual placement, ends adjustment and refreshes the thumbnails shown for the
        /// current index.
        /// </summary>
        public void SaveAdjustment()
        {
            SectionBeingAdjusted.SaveAdjustment();
            SectionBeingAdjusted = null;

            UpdateCurrentlyShownRefinementResultImage();
        }

        /// <summary>
        /// For the last result it only saves. Otherwise it destroys every later result not marked
        /// for deletion, saves this adjustment and runs refinement again. RunRefinement then
        /// chooses its anchor from the leading run of Refined sections, as described there.
        /// </summary>
        public async Task SaveAdjustmentAndContinue()
        {
            var indexOfSectionBeingAdjusted = refinedSectionResults.IndexOf(sectionBeingAdjusted);
            if (indexOfSectionBeingAdjusted == refinedSectionResults.Count - 1)
            {
                SaveAdjustment();
                return;
            }

            for (var i = indexOfSectionBeingAdjusted + 1; i < refinedSectionResults.Count; i++)
            {
                // Marked sections are skipped here so they keep the marked state when
                // RunRefinement searches for its anchor.
                if (refinedSectionResults[i].State == RefinementState.MarkedForDeletion)
                {
                    //Remember the section is still in this state when searching for the first valid section
                    continue;
                }

                refinedSectionResults[i].Destroy();
            }

            SaveAdjustment();

            await RunRefinement();
        }

        /// <summary>
        /// Discards the in-progress adjustment. The extra event raise repeats the one from the
        /// SectionBeingAdjusted setter.
        /// </summary>
        public void CancelAdjustment()
        {
            SectionBeingAdjusted.CancelAdjustment();
            SectionBeingAdjusted = null;

            AdjustmentInProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Records the section's layer guid so a rebuild recreates it as marked and
        /// ApplyRefinementResults deletes its layers; then ends adjustment.
        /// </summary>
        public void MarkSectionForDeletion()
        {
            sectionIdsToBeDeleted.Add(sectionBeingAdjusted.SectionLayerId);
            SectionBeingAdjusted.MarkForDeletion();
            SectionBeingAdjusted = null;

            AdjustmentInProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unmarks the selected section, removes its guid from the deletion set, and immediately
        /// re-enters adjustment for the result at the current index.
        /// </summary>
        public void RestoreSection()
        {
            sectionIdsToBeDeleted.Remove(SelectedRefinementSection.SectionLayerId);
            SelectedRefinementSection.Restore();
            AdjustmentInProgressChanged?.Invoke(this, EventArgs.Empty);
            AdjustSectionPlacement();
        }

        /// <summary>
        /// Does nothing before the first run, when no cancellation source exists yet.
        /// </summary>
        public void StopRefinement()
        {
            if (refinementCancellationSource != null)
            {
                refinementCancellationSource.Cancel();
            }
        }

        /// <summary>
        /// After confirmation, rebuilds the results from the cached template. wipeImage false keeps
        /// the template image, its geometry and the deletion marks.
        /// </summary>
        public void ResetAllRefinementResults()
        {
            var result = dialogService.ShowMessage(title: "Refinement Reset Warning",
                 message: "Are you sure you wish to delete all refinement results? These results are not recoverable.",
                 buttonPreset: MessageDialog.ButtonPreset.YesNo,
                 icon: MessageDialog.DialogIcon.Warning);

            if (result != MessageDialog.Result.Yes)
            {
                return;
            }

            ResetRefinement(wipeImage: false);
            CreateAllSectionRefinementDataFromCutoutTemplate();
        }

        /// <summary>
        /// If sections are marked, it refuses when every result is marked, confirms the deletion,
        /// and deletes each marked section layer together with its preview tile layer. It then
        /// refreshes the workflow's found sections. Next, it applies results for sections neither
        /// marked nor failed, resets and moves to the next step.
        /// </summary>
        public void ApplyRefinementResults()
        {
            if (sectionIdsToBeDeleted.Count > 0)
            {
                var sectionNamesToBeDeleted = refinedSectionResults.Where(x => sectionIdsToBeDeleted.Contains(x.SectionLayerId)).Select(y => y.Name).ToList();

                // Compares result count with marked ids; when they match, no section would remain.
                if (refinedSectionResults.Count == sectionIdsToBeDeleted.Count)
                {
                    dialogService.ShowMessage("Invalid Operation", "All sections have been marked for deletion. This operation is not supported here. Please go back to the first step in the workflow and recreate the section template to reset everything.", MessageDialog.ButtonPreset.OK, MessageDialog.DialogIcon.Warning);
                    return;
                }

                var message = "";
                // Up to nine names are listed one per line; ten or more are summarized by count to
                // keep the dialog short.
                if (sectionNamesToBeDeleted.Count < 10)
                {
                    message += "The following sections have been marked for deletion. These sections will be deleted: \n\n";
                    sectionNamesToBeDeleted.ForEach(x => message += $"{x}\n");
                }
                else
                {
                    message += $"{sectionNamesToBeDeleted.Count} sections will be deleted.";
                }

                message += "\n This action is not reversible. Do you wish to continue?";

                var result = dialogService.ShowMessage("Confirm Section Deletion", message, MessageDialog.ButtonPreset.YesNo, MessageDialog.DialogIcon.Warning);

                if (result != MessageDialog.Result.Yes)
                {
                    return;
                }

                var sectionToPreviewGuidDict = workflow.GetSectionPreviewLUT();

                foreach (var layerGuidToDelete in sectionIdsToBeDeleted)
                {
                    var layerToDelete = layersManagerService.FindLayer(layerGuidToDelete);

                    if (layerToDelete != null)
                    {
                        layersManagerService.DeleteLayer(layerToDelete);
                    }

                    var correspondingAnnotationLayer =
                        sectionToPreviewGuidDict.Keys.First(x => x.Guid == layerGuidToDelete);

                    if (correspondingAnnotationLayer == null)
                    {
                        throw new InvalidOperationException("Could not find preview layer to delete associated with section. This should not be possible");
                    }

                    var previewTileLayer = layersManagerService.FindLayer(sectionToPreviewGuidDict[correspondingAnnotationLayer]);

                    if (previewTileLayer != null)
                    {
                        layersManagerService.DeleteLayer(previewTileLayer);
                    }
                }

                // Refreshes the workflow's found-section list after the layer deletions.
                workflow.CheckForFoundSections();
            }

            refinedSectionResults.ForEach(x =>
            {
                // Failed and marked sections keep their original placement; only the rest apply
                // their refinement.
                if (x.State != RefinementState.MarkedForDeletion && x.State != RefinementState.FailedOnFull && x.State != RefinementState.FailedOnCutout)
                {
                    x.ApplyRefinement();
                }
            });

            // Reset happens before MoveNext, so the next step starts with no refinement results or
            // preview group.
            ResetRefinement(wipeImage: true);

            workflow.MoveNext();
        }

        #region Bindable Properties

        /// <summary>
        /// True when any result is neither Refined nor marked for deletion, including UnRefined and
        /// failed ones.
        /// </summary>
        public bool SomeSectionsUnrefined => refinedSectionResults.Any(x => x.State != RefinementState.Refined && x.State != RefinementState.MarkedForDeletion);

        private BitmapSource refinementTemplateImage;
        /// <summary>
        /// Each bindable setter below stores the value and raises its matching event through
        /// TriggerChange, with no equality check, so setting the same value still notifies.
        /// </summary>
        public BitmapSource RefinementTemplateImage
        {
            get => refinementTemplateImage;
            set
            {
                refinementTemplateImage = value;
                TriggerChange(RefinementTemplateImageChanged);
            }
        }

        public event EventHandler RefinementTemplateImageChanged;

        // ReSharper disable once InconsistentNaming
        private bool refinementIsRunning;
        public bool RefinementIsRunning
        {
            get => refinementIsRunning;
            set
            {
                refinementIsRunning = value;
                TriggerChange(RefinementIsRunningChanged);
            }
        }
        public event EventHandler RefinementIsRunningChanged;

        // ReSharper disable once InconsistentNaming
        private bool refinementHasRun;
        public bool RefinementHasRun
        {
            get => refinementHasRun;
            set
            {
                refinementHasRun = value;
                TriggerChange(RefinementHasRunChanged);
            }
        }
        public event EventHandler RefinementHasRunChanged;

        // ReSharper disable once InconsistentNaming
        private double refinementProgress;
        public double RefinementProgress
        {
            get => refinementProgress;
            set
            {
                refinementProgress = value;
                TriggerChange(RefinementProgressChanged);
            }
        }
        public event EventHandler RefinementProgressChanged;

        private ISectionRefinementData selectedRefinementSection;
        public ISectionRefinementData SelectedRefinementSection
        {
            get => selectedRefinementSection;
            set
            {
                selectedRefinementSection = value;
                TriggerChange(SelectedRefinementSectionChanged);
            }
        }
        public event EventHandler SelectedRefinementSectionChanged;

        private ISectionRefinementData sectionBeingAdjusted;
        /// <summary>
        /// Setting this always raises AdjustmentInProgressChanged, so AdjustmentInProgress is
        /// re-read after each assignment, including null.
        /// </summary>
        public ISectionRefinementData SectionBeingAdjusted
        {
            get => sectionBeingAdjusted;
            set
            {
                sectionBeingAdjusted = value;
                AdjustmentInProgressChanged(this, EventArgs.Empty);
            }
        }

        public bool AdjustmentInProgress => sectionBeingAdjusted != null;
        public event EventHandler AdjustmentInProgressChanged;

        public int TotalSectionCount => workflow.FoundSections.Count;

        private int currentRefinementResultImageIndex;
        /// <summary>
        /// Setting the index also pushes the previous and current thumbnails to listeners through
        /// UpdateCurrentlyShownRefinementResultImage.
        /// </summary>
        public int CurrentRefinementResultImageIndex
        {
            get => currentRefinementResultImageIndex;
            set
            {
                currentRefinementResultImageIndex = value;
                UpdateCurrentlyShownRefinementResultImage();
            }
        }

        // ReSharper disable once EventNeverSubscribedTo.Global
        public event EventHandler<RefinementResultImages> CurrentRefinementResultImageChanged;
        #endregion

        #region Internal Methods

        /// <summary>
        /// Raised by a result's Selected event; the sender becomes the selected section and its
        /// position becomes the shown index (−1 if it is not in the list).
        /// </summary>
        private void SelectedSectionChanged(object sender, EventArgs e)
        {
            SelectedRefinementSection = sender as ISectionRefinementData;
            CurrentRefinementResultImageIndex = refinedSectionResults.IndexOf(SelectedRefinementSection);
        }

        /// <summary>
        /// Clears the selection while adjusting, so the selection and the adjustment never point to
        /// a section at the same time.
        /// </summary>
        private void AdjustSectionPlacement(ISectionRefinementData sectionToAdjust)
        {
            SectionBeingAdjusted = sectionToAdjust;
            SelectedRefinementSection = null;

            sectionToAdjust.AdjustPlacement();
        }

        /// <summary>
        /// Unsubscribes Selected before destroying each result so discarded results stop driving
        /// the selection. It resets progress, index and adjustment, and deletes the refinement
        /// preview group layer if it still exists. It then starts a new empty result list.
        /// wipeImage true also drops the template image, the cached geometry and the deletion
        /// marks.
        /// </summary>
        private void ResetRefinement(bool wipeImage)
        {
            refinedSectionResults.ForEach(x =>
            {
                x.Selected -= SelectedSectionChanged;
                x.Destroy();
            });

            SelectedRefinementSection = null;
            RefinementProgress = 0;
            CurrentRefinementResultImageIndex = 0;
            SectionBeingAdjusted = null;

            if (workflow.ATSectionRefinementPreviewGroup != null)
            {
                if (layersManagerService.FindLayer(workflow.ATSectionRefinementPreviewGroup.Guid) != null)
                {
                    layersManagerService.DeleteLayer(workflow.ATSectionRefinementPreviewGroup);
                }

                workflow.ATSectionRefinementPreviewGroup = null;
            }

            refinedSectionResults = new List<ISectionRefinementData>();

            if (wipeImage)
            {
                RefinementTemplateImage = null;
                cachedOriginalCutoutWidth = Length.Empty;
                cachedOriginalCutoutHeight = Length.Empty;
                cachedOriginalCutoutPixelSize = Length.Empty;
                cachedOriginalCutoutOffset = PhysicalOffset.Zero;
                sectionIdsToBeDeleted.Clear();
            }

            RefinementHasRun = false;
        }

        /// <summary>
        /// Saves the GDI bitmap as BMP into memory and decodes it with OnLoad caching, so the image
        /// is fully read before the using block disposes the stream. A null bitmap yields null.
        /// </summary>
        private BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        /// <summary>
        /// All UI-bound events and image assignments in this class go through the dispatcher
        /// service.
        /// </summary>
        private void CallOnUIThread(Action action)
        {
            dispatcherService.Invoke(action);
        }

        /// <summary>
        /// Creates one result per found section, in order. Sections in the deletion set become
        /// marked results. The first section not marked becomes the fixed initial result, built
        /// with the cached offset and initialized at once. Every other section gets a plain result
        /// without the offset. Each found section must have an entry in previewLUT, or the indexer
        /// throws. Selected handlers are attached at the end.
        /// </summary>
        private void CreateAllSectionRefinementDataFromCutoutTemplate()
        {
            var firstSection = workflow.FoundSections.First();
            var firstPreview = previewLUT[firstSection];

            var initialPositionFound = false;

            for (var i = 0; i < workflow.FoundSections.Count; i++)
            {
                var annotationLayerForSection = workflow.FoundSections[i];

                ISectionRefinementData sectionRefinementData;
                if (sectionIdsToBeDeleted.Contains(annotationLayerForSection.Guid))
                {
                    var sectionRefinementDataMarkedForDeletion = sectionRefinementFactory.CreateMarkedForDeletion(
                        annotationLayerForSection,
                        previewLUT[annotationLayerForSection],
                        cachedOriginalCutoutResolution, 
                        cachedOriginalCutoutPixelSize,
                        cachedOriginalCutoutOffset, 
                        cachedOriginalCutoutWidth, 
                        cachedOriginalCutoutHeight);
                    
                    sectionRefinementDataMarkedForDeletion.ShowCutoutResult();
                    refinedSectionResults.Add(sectionRefinementDataMarkedForDeletion);
                }

                else if (!initialPositionFound)
                {
                    var sectionRefinementDataWithInitialState = sectionRefinementFactory.CreateFullyRefined(
                        annotationLayerForSection, 
                        previewLUT[annotationLayerForSection], 
                        cachedOriginalCutoutResolution, 
                        cachedOriginalCutoutPixelSize,
                        cachedOriginalCutoutOffset, 
                        cachedOriginalCutoutWidth, 
                        cachedOriginalCutoutHeight);
                    
                    // Initialized with false, unlike the Initialize(true) calls made during
                    // refinement runs.
                    sectionRefinementDataWithInitialState.Initialize(false);
                    refinedSectionResults.Add(sectionRefinementDataWithInitialState);
                    initialPositionFound = true;
                }

                else
                {
                    sectionRefinementData = sectionRefinementFactory.Create(
                        annotationLayerForSection,
                        previewLUT[annotationLayerForSection], 
                        cachedOriginalCutoutResolution,
                        cachedOriginalCutoutPixelSize, 
                        cachedOriginalCutoutWidth, 
                        cachedOriginalCutoutHeight);
                    
                    refinedSectionResults.Add(sectionRefinementData);
                }
            }

            refinedSectionResults.ForEach(x => x.Selected += SelectedSectionChanged);
        }

        /// <summary>
        /// Sends the thumbnails for the previous and current results. At index 0 both are the
        /// current result, and an empty list sends null, which listeners must handle.
        /// </summary>
        private void UpdateCurrentlyShownRefinementResultImage()
        {
            if (refinedSectionResults.Count == 0)
            {
                CallOnUIThread(() => CurrentRefinementResultImageChanged?.Invoke(this, null));
                return;
            }

            var sectionData = refinedSectionResults[CurrentRefinementResultImageIndex];
            var previousSectionData = sectionData;
            if (CurrentRefinementResultImageIndex > 0)
            {
                previousSectionData = refinedSectionResults[CurrentRefinementResultImageIndex - 1];
            }

            CallOnUIThread(() => CurrentRefinementResultImageChanged?.Invoke(this, new RefinementResultImages(BitmapToImageSource(previousSectionData.ResultThumbnail), BitmapToImageSource(sectionData.ResultThumbnail))));
        }

        /// <summary>
        /// Hides only visible layers that are not tile layers, not either workflow preview group
        /// and not array tomography layers. Each hidden guid is recorded after clearing the set
        /// from any previous run.
        /// </summary>
        private void HideAllOtherLayers()
        {
            visibleLayerGroupsPriorToRefinementRun.Clear();

            foreach (var layer in layersManagerService.GetAllLayers())
            {
                if (!layer.Visible || layer is ITileLayer || layer == workflow.ATSectionPreviewGroup ||
                    layer == workflow.ATSectionRefinementPreviewGroup ||
                    arrayTomoLayerTypeIdentifierService.IsLayerFromArrayTomo(layer))
                {
                    continue;
                }

                visibleLayerGroupsPriorToRefinementRun.Add(layer.Guid);
                layer.Visible = false;
            }
        }

        /// <summary>
        /// Layers deleted since hiding are skipped. The recorded set is not cleared here; the next
        /// HideAllOtherLayers clears it.
        /// </summary>
        private void ShowAllOtherLayers()
        {
            foreach (var layerUID in visibleLayerGroupsPriorToRefinementRun)
            {
                var layer = layersManagerService.FindLayer(layerUID);
                if (layer != null)
                {
                    layer.Visible = true;
                }
            }
        }

        #endregion
    }
}
