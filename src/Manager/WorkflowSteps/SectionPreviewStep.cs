/*
 * Drives the optional section-preview step of an array tomography workflow. The user selects a
 * section annotation and creates a template preview tile layer placed relative to that section,
 * then acquires it, copies it at the same offset onto every found section and acquires those
 * copies through the acquisition handler. All parts share the workflow's section preview lookup
 * table, which maps a section annotation to the Guid of its preview tile layer and is saved
 * through the state service after it changes. DetermineStepState prunes that table, picks the
 * template, recomputes progress and decides completion. It runs after user actions, layer removals
 * and acquisition end.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews;
using Rendario.Types;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using static Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogService;
using MessageDialog = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

#endregion

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class SectionPreviewStep : ArrayTomoWorkflowStep
    {
        #region Members

        /// <summary>
        /// Computes where a preview region sits for a section, and the offset between an existing
        /// preview and its section, so that offset can be reused on other sections.
        /// </summary>
        private readonly ISectionPreviewRegionCalculator sectionPreviewRegionCalculator;
        private readonly ISectionPreviewTileSetCreator sectionPreviewTileSetCreator;
        private readonly ISectionPreviewAcquisitionHandler sectionPreviewAcquisitionHandler;

        private readonly ILayersManagerService layersManagerService;
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly IMicroscopeManager microscopeManager;
        private readonly IArrayTomoLayerCreationService arrayTomoLayerCreationService;
        private readonly IArrayTomoWorkflowStateService arrayTomoWorkflowStateService;
        private readonly ISelectionService selectionService;
        private readonly IViewerService viewerService;
        private readonly ILayerDeletionHelper layerDeletionHelper;

        /// <summary>
        /// Percentage in the range 0 to 100, set only by UpdateCurrentPreviewAcquisitionProgress.
        /// </summary>
        private double allPreviewsProgress;
        private bool isRunning;
        private bool firstSectionPreviewCompleted;
        /// <summary>
        /// The preview whose region and settings are copied to other sections. It is found in the
        /// lookup table by its Guid.
        /// </summary>
        private ITileLayer templateSectionPreview;
        private bool allPreviewsCompleted;
        private bool canAcquirePreviews;
        private IAnnotationLayer selectedSection;

        #endregion

        #region Properties

        public event EventHandler AllPreviewsProgressChanged;

        public double AllPreviewsProgress
        {
            get => allPreviewsProgress;

            set
            {
                allPreviewsProgress = value;
                TriggerChange(AllPreviewsProgressChanged);
            }
        }

        public event EventHandler IsRunningChanged;

        public bool IsRunning
        {
            get => isRunning;

            set
            {
                isRunning = value;
                TriggerChange(IsRunningChanged);
            }
        }

        public event EventHandler FirstSectionPreviewCompletedChanged;

        public bool FirstSectionPreviewCompleted
        {
            get => firstSectionPreviewCompleted;

            set
            {
                firstSectionPreviewCompleted = value;
                TriggerChange(FirstSectionPreviewCompletedChanged);
            }
        }

        public event EventHandler TemplateSectionPreviewChanged;

        public ITileLayer TemplateSectionPreview
        {
            get => templateSectionPreview;

            set
            {
                templateSectionPreview = value;
                TemplateSectionPreviewChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the preview tile layers of every lookup entry except the template. Example: a
        /// table with 3 entries, one of them the template and one whose layer was deleted, yields a
        /// list of 1. The list is empty when there is no template or only one entry.
        /// </summary>
        public List<ITileLayer> RemainingPreviews
        {
            get
            {
                var previewList = new List<ITileLayer>();
                var previewLut = workflow.GetSectionPreviewLUT();
                // The null-conditional comparison is false for a null table, so a missing table
                // gives an empty list instead of an exception.
                if (previewLut?.Count > 1 && TemplateSectionPreview != null)
                {
                    var remainingGuids = previewLut.Values.Where(x => x != TemplateSectionPreview.Guid);
                    foreach (var remainingGuid in remainingGuids)
                    {
                        // Guids that no longer resolve to a tile layer are skipped silently.
                        if (layersManagerService?.FindLayer(remainingGuid) is ITileLayer tileLayer)
                        {
                            previewList.Add(tileLayer);
                        }
                    }
                }
                return previewList;
            }
        }

        public event EventHandler AllPreviewsCompletedChanged;

        public bool AllPreviewsCompleted
        {
            get => allPreviewsCompleted;

            set
            {
                allPreviewsCompleted = value;
                TriggerChange(AllPreviewsCompletedChanged);
            }
        }

        public event EventHandler CanAcquirePreviewsChanged;

        public bool CanAcquirePreviews
        {
            get => canAcquirePreviews;

            set
            {
                canAcquirePreviews = value;
                TriggerChange(CanAcquirePreviewsChanged);
            }
        }

        public event EventHandler SelectedSectionChanged;

        public IAnnotationLayer SelectedSection
        {
            get => selectedSection;

            set
            {
                selectedSection = value;
                SelectedSectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Passes the step title and shared workflow services to the base step, then wires
        /// selection, layer-removal and acquisition events. The layer-removal and acquisition
        /// handlers act only while this step is the current step.
        /// </summary>
        public SectionPreviewStep(ISectionPreviewRegionCalculator sectionPreviewRegionCalculator,
                                  ISectionPreviewTileSetCreator sectionPreviewTileSetCreator,
                                  ISectionPreviewAcquisitionHandler sectionPreviewAcquisitionHandler,
                                  ILayerDeletionHelper layerDeletionHelper,
                                  ILayersManagerService layersManagerService,
                                  ISelectionService selectionService,
                                  IAcquisitionJobDirector jobDirector,
                                  IMicroscopeManager microscopeManager,
                                  IArrayTomoLayerCreationService arrayTomoLayerCreationService,
                                  IArrayTomoWorkflowStateService arrayTomoWorkflowStateService,
                                  IViewerService viewerService,
                                  IArrayTomoWorkflow workflow,
                                  IArrayTomoLayerHelper arrayTomoLayerHelper,
                                  IDialogService dialogService,
                                  IDialogFactoryService dialogFactoryService,
                                  IArrayTomoCleanUpService arrayTomoCleanUpService,
                                  IATLoggingService loggingService)
            : base("Section Previews (optional)", workflow, arrayTomoLayerHelper, dialogService, dialogFactoryService, arrayTomoCleanUpService, loggingService)
        {
            this.sectionPreviewRegionCalculator = sectionPreviewRegionCalculator;
            this.sectionPreviewTileSetCreator = sectionPreviewTileSetCreator;
            this.sectionPreviewAcquisitionHandler = sectionPreviewAcquisitionHandler;
            this.layersManagerService = layersManagerService;
            this.jobDirector = jobDirector;
            this.microscopeManager = microscopeManager;
            this.arrayTomoLayerCreationService = arrayTomoLayerCreationService;
            this.arrayTomoWorkflowStateService = arrayTomoWorkflowStateService;
            this.selectionService = selectionService;
            this.viewerService = viewerService;
            this.layerDeletionHelper = layerDeletionHelper;

            // Subscribe to events triggered by workflow step gui/user actions.
            this.selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;

            // Subscribe to layer/layergroup events
            this.layersManagerService.LayerRemoved += (sender, args) =>
            {
                // A layer removed elsewhere may be a preview. Recomputing state drops its
                // now-dangling entry from the lookup table.
                if (IsCurrentStep)
                {
                    DetermineStepState();
                }
            };

            // Subscribe to events triggered by attribute/button acquisition handler
            this.sectionPreviewAcquisitionHandler.Started += SectionPreviewAcquisitionHandler_Started;
            // Ended clears IsRunning and recomputes the full step state, so completion is
            // re-evaluated once acquisition stops.
            this.sectionPreviewAcquisitionHandler.Ended += SectionPreviewAcquisitionHandler_Ended;
            this.sectionPreviewAcquisitionHandler.SomeJobCompleted += SectionPreviewAcquisitionHandler_SomeJobCompleted;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds all derived step state from the lookup table and layer manager. Without an
        /// array tomography layer group, the preview-completion flags are cleared and no table work
        /// is done.
        /// </summary>
        public override void DetermineStepState()
        {
            base.DetermineStepState();

            if (workflow.ATLayerGroup != null)
            {
                // Pruning must run first so that template selection and progress counting never
                // see Guids of deleted layers.
                VerifyPreviewAndPatternLinkingWithProject();
                CheckIfSelectedSectionPreviewCreated();
                UpdateCurrentPreviewAcquisitionProgress();
            }
            else
            {
                FirstSectionPreviewCompleted = false;
                AllPreviewsCompleted = false;
            }

            // Acquisition buttons follow the microscope connection and are recomputed on every
            // state pass.
            CanAcquirePreviews = microscopeManager.IsConnected;
            // The step counts as complete when there is no preview group, when every preview is
            // acquired, or when no preview is acquired at all. Example: with a group and 2 of 5
            // previews acquired it is incomplete, with 0 of 5 it is complete, and with 5 of 5 it
            // is complete.
            IsCompleted = (workflow.ATSectionPreviewGroup != null && AllPreviewsCompleted) || workflow.ATSectionPreviewGroup == null || !IsAnyPreviewAcquired();
            // Refinement is skipped when the step is complete without a full preview set, for
            // example when no preview was acquired.
            workflow.SkipRefinementProcess = IsCompleted && !AllPreviewsCompleted;
        }

        /// <summary>
        /// On completion with only a partial preview set, the whole preview group is deleted. A
        /// full set is kept.
        /// </summary>
        protected override void OnStepCompleted()
        {
            base.OnStepCompleted();

            if (!AllPreviewsCompleted && workflow.ATSectionPreviewGroup != null)
            {
                layerDeletionHelper.TryDeleteLayer(workflow.ATSectionPreviewGroup.Guid);
            }
        }

        /// <summary>
        /// Never skipped automatically. Leaving it without previews is handled through IsCompleted
        /// instead.
        /// </summary>
        public override bool SkipStep => false;

        /// <summary>
        /// Centers the viewer on the selected section and does nothing when no section is selected.
        /// Failures are reported, not rethrown.
        /// </summary>
        public void CenterViewOnSection()
        {
            try
            {
                if (SelectedSection == null)
                {
                    return;
                }
                arrayTomoLayerHelper.CenterViewOnSection(SelectedSection);
            }
            catch (Exception exception)
            {
                ReportAndShowError("Error occurred trying to go to first section.", exception);
            }
        }

        /// <summary>
        /// Places the template preview on the selected section. With no template yet, it computes a
        /// region from the section and creates a layer from the current microscope settings. With
        /// an existing template, it measures the template's offset from its own section, applies
        /// the same offset to the selected section, copies the template there, relinks the table
        /// and deletes the old template layer.
        /// </summary>
        public void CreateTemplateSectionPreview()
        {
            try
            {
                if (SelectedSection == null)
                {
                    return;
                }

                // Create new section preview group or check if already existing
                if (workflow.ATSectionPreviewGroup == null || layersManagerService.FindLayer(workflow.ATSectionPreviewGroup.Guid) == null)
                {
                    workflow.ATSectionPreviewGroup = arrayTomoLayerCreationService.CreateSectionPreviewLayerGroup();
                }

                ITileLayer sectionPreviewTileLayer = null;
                if (TemplateSectionPreview == null)
                {
                    var overviewRegionParameters = sectionPreviewRegionCalculator.CalculateSectionPreviewLocation(SelectedSection);
                    sectionPreviewTileLayer =
                        sectionPreviewTileSetCreator.CreatePreviewWithCurrentMicroscopeSettings(SelectedSection, workflow.ATSectionPreviewGroup, overviewRegionParameters);

                    workflow.AddSectionPreview(SelectedSection, sectionPreviewTileLayer.Guid);
                }
                else
                {
                    // Get looked up section for current preview
                    var templateSection = workflow.GetSectionPreviewLUT().First(x => x.Value == TemplateSectionPreview.Guid).Key;

                    // Calculate region offset
                    var templatePreviewOffset = sectionPreviewRegionCalculator.CalculatePreviewOffsetFromSection(TemplateSectionPreview, templateSection);

                    // Create region parameters for selected new section
                    var previewRegionParameters = sectionPreviewRegionCalculator.CalculateSectionPreviewLocationWithOffset(SelectedSection, templatePreviewOffset);

                    // Copy preview settings to new preview region
                    sectionPreviewTileLayer = sectionPreviewTileSetCreator.CopyPreviewToOtherSection(TemplateSectionPreview, workflow.ATSectionPreviewGroup, selectedSection, previewRegionParameters);

                    // Update and save LUT
                    var lookupTable = workflow.GetSectionPreviewLUT();

                    // The old section key is removed so that the new template is linked only to
                    // the newly selected section.
                    var oldKeyPair = lookupTable.First(x => x.Value == TemplateSectionPreview.Guid);
                    lookupTable.Remove(oldKeyPair.Key);
                    lookupTable.Add(SelectedSection, sectionPreviewTileLayer.Guid);

                    // The relinked table is saved before the old layer is deleted.
                    arrayTomoWorkflowStateService.SaveSectionPreviewLinking(workflow.ATLayerGroup, lookupTable);

                    // Remove old template preview layer
                    layerDeletionHelper.TryDeleteLayer(TemplateSectionPreview.Guid);
                }

                // Update preview
                TemplateSectionPreview = sectionPreviewTileLayer;
                TemplateSectionPreview.DisableAutoStitching = true;

                // Selects, centers and rotates the viewer to the new template so the user sees
                // where it landed.
                selectionService.SelectLayer(TemplateSectionPreview);
                viewerService.CenterOn(TemplateSectionPreview, false);
                viewerService.RotateTo(TemplateSectionPreview, false);

                // Recomputing state also resets SelectedSection to the section of the first lookup
                // entry.
                DetermineStepState();
            }
            catch (Exception exception)
            {
                ReportAndShowError("Error occurred trying to preview first section.", exception);
            }
        }

        /// <summary>
        /// Starts acquisition of the template only. It finds the job containing the template's Guid
        /// and preempts it if it can be started and preempted. Otherwise nothing starts.
        /// </summary>
        public void AcquireSectionPreview()
        {
            if (TemplateSectionPreview == null)
            {
                return;
            }
            // Marked incomplete up front. DetermineStepState, run when the handler reports Ended,
            // restores the real value.
            IsCompleted = false;

            var sectionPreviewAcquisitionJob = jobDirector.FindJob<IAcquisitionJob>(job => job.Contains(TemplateSectionPreview.Guid));

            if (sectionPreviewAcquisitionJob?.CanBeStarted == true && jobDirector.CanPreemptJob(sectionPreviewAcquisitionJob))
            {
                jobDirector.PreemptJob(sectionPreviewAcquisitionJob);
            }
        }

        /// <summary>
        /// Resets the template layer, then recomputes state so FirstSectionPreviewCompleted and the
        /// progress reflect the cleared tiles.
        /// </summary>
        public void ResetSectionPreview()
        {
            try
            {
                if (TemplateSectionPreview == null)
                {
                    return;
                }
                TemplateSectionPreview.Reset();
                DetermineStepState();
            }
            catch (Exception exception)
            {
                ReportAndShowError("Error occurred trying to reset section previews.", exception);
            }
        }

        /// <summary>
        /// Copies the template to every found section lacking a live preview, saves the links,
        /// refreshes progress and then starts acquisition through the handler.
        /// </summary>
        public void AcquireRemainingPreviews()
        {
            try
            {
                var previewImageLut = workflow.GetSectionPreviewLUT();
                // The template must be linked to a section, because that section is needed to
                // compute the offset reused for all other sections.
                if (!previewImageLut.ContainsValue(TemplateSectionPreview.Guid))
                {
                    throw new InvalidOperationException("Could not find section associated with template section preview tile layer!");
                }

                var templateAnnotationLayer = previewImageLut.First(x => x.Value == TemplateSectionPreview.Guid).Key;
                var templateSectionOffset = sectionPreviewRegionCalculator.CalculatePreviewOffsetFromSection(TemplateSectionPreview, templateAnnotationLayer);

                // This call also saves the table. Progress is then recomputed against the new, not
                // yet acquired layers. Example: with the template acquired and 4 copies added out
                // of 5 sections, progress is 20.
                CreatePreviewsForRemainingSections(previewImageLut, templateSectionOffset);

                UpdateCurrentPreviewAcquisitionProgress();

                // Starts the acquisition of the preview images
                sectionPreviewAcquisitionHandler.AcquirePreviews();
            }
            catch (Exception exception)
            {
                ReportAndShowError("Error occurred trying to start acquisition of section previews.", exception);
            }
        }

        /// <summary>
        /// After a Yes/No confirmation, deletes every preview layer except the template, removes
        /// their table entries, saves the table and recomputes progress. Any answer other than Yes
        /// leaves everything unchanged.
        /// </summary>
        public void DeletePreviews()
        {
            try
            {
                var result = dialogService.ShowMessage("Delete Previews",
                 "All section previews will be deleted except the template section preview.\n\nDo you wish to continue?",
                                MessageDialog.ButtonPreset.YesNo,
                                MessageDialog.DialogIcon.Question);

                if (result != MessageDialog.Result.Yes) { return; }

                var previewImageLut = workflow.GetSectionPreviewLUT();
                // A separate dictionary is built so the original table can be edited afterwards
                // without modifying the collection being enumerated.
                var lookupTableIgnoringTemplateLayer = previewImageLut.Where(x => x.Value != TemplateSectionPreview.Guid)
                    .ToDictionary(i => i.Key, i => i.Value);

                // Clearing layers
                ClearExistingSectionPreviewData(lookupTableIgnoringTemplateLayer, true);

                // Update LUT with leftOver Template.
                foreach (var lutKey in lookupTableIgnoringTemplateLayer.Keys)
                {
                    previewImageLut.Remove(lutKey);
                }

                arrayTomoWorkflowStateService.SaveSectionPreviewLinking(workflow.ATLayerGroup, previewImageLut);
                UpdateCurrentPreviewAcquisitionProgress();
            }
            catch (Exception exception)
            {
                ReportAndShowError("Error occurred trying to reset section previews.", exception);
            }
        }

        /// <summary>
        /// True only when the selected section's table entry points at the template's Guid. It is
        /// false with no selection or no entry.
        /// </summary>
        public bool IsCurrentSectionLinkedToTemplateLayer()
        {
            if (SelectedSection == null)
            {
                return false;
            }

            var lookupTable = workflow.GetSectionPreviewLUT();
            if (!lookupTable.ContainsKey(SelectedSection))
            {
                return false;
            }

            return lookupTable[SelectedSection] == TemplateSectionPreview.Guid;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each finished job refreshes progress so the percentage advances during a long batch.
        /// </summary>
        private void SectionPreviewAcquisitionHandler_SomeJobCompleted(object sender, JobEventArgs e)
        {
            if (IsCurrentStep)
            {
                UpdateCurrentPreviewAcquisitionProgress();
            }
        }

        private void SectionPreviewAcquisitionHandler_Ended(object sender, EventArgs e)
        {
            if (IsCurrentStep)
            {
                IsRunning = false;
                DetermineStepState();
            }
        }

        /// <summary>
        /// Only the running flag changes here. Completion is re-evaluated when the handler reports
        /// Ended.
        /// </summary>
        private void SectionPreviewAcquisitionHandler_Started(object sender, EventArgs e)
        {
            if (IsCurrentStep)
            {
                IsRunning = true;
            }
        }

        /// <summary>
        /// For each found section, an entry whose layer has been deleted is removed first, so that
        /// section gets a fresh copy. Sections without an entry receive a copy of the template at
        /// the shared offset. The copy is moved to index 0 of the preview group and made visible.
        /// Sections with a live preview, including the template's section, are left as they are.
        /// </summary>
        private void CreatePreviewsForRemainingSections(Dictionary<IAnnotationLayer, Guid> previewImageLut, ISectionPreviewOffsetWithoutStageR templateSectionOffset)
        {
            var processedSectionsCount = 0;
            // The waiting dialog is disposed when the block ends, even if creation throws.
            using (var waitingDialogViewModel = dialogService.ShowWaitingDialog("Creating Preview Layers. Please wait...", "Creating Preview Layers"))
            {
                foreach (var section in workflow.FoundSections)
                {
                    if (previewImageLut.ContainsKey(section) && layersManagerService.FindLayer(previewImageLut[section]) == null)
                    {
                        previewImageLut.Remove(section);
                    }

                    if (!previewImageLut.ContainsKey(section))
                    {
                        var newRegionParams = sectionPreviewRegionCalculator.CalculateSectionPreviewLocationWithOffset(section, templateSectionOffset);
                        var newPreviewImage = sectionPreviewTileSetCreator.CopyPreviewToOtherSection(TemplateSectionPreview, workflow.ATSectionPreviewGroup,
                            section, newRegionParams);
                        layersManagerService.MoveLayer(newPreviewImage, workflow.ATSectionPreviewGroup, 0);
                        newPreviewImage.DisableAutoStitching = true;
                        newPreviewImage.Visible = true;

                        if (previewImageLut.ContainsKey(section))
                        {
                            previewImageLut[section] = newPreviewImage.Guid;
                        }
                        else
                        {
                            previewImageLut.Add(section, newPreviewImage.Guid);
                        }
                    }
                    processedSectionsCount++;
                    // Progress counts every section visited, including skipped ones. Example: 3 of
                    // 12 sections gives 25.
                    waitingDialogViewModel.Content.UpdateProgress(100.0 * processedSectionsCount / workflow.FoundSections.Count);
                }

                // The table is saved once, after all copies exist.
                arrayTomoWorkflowStateService.SaveSectionPreviewLinking(workflow.ATLayerGroup, previewImageLut);
            }
        }

        /// <summary>
        /// Treats the current layer as a section only if it is an annotation layer whose lowercased
        /// display name starts with "section". Example: "Section 12" is selected, while "Ribbon 1"
        /// or a tile layer sets SelectedSection to null.
        /// </summary>
        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            var currentLayer = selectionService.CurrentLayer;
            if (currentLayer != null && currentLayer is IAnnotationLayer && currentLayer.DisplayName.ToLower().StartsWith("section"))
            {
                SelectedSection = currentLayer as IAnnotationLayer;
            }
            else
            {
                SelectedSection = null;
            }
        }

        /// <summary>
        /// Counts table entries whose layer is a tile layer with all tiles acquired and divides by
        /// the number of found sections. Example: 3 acquired of 12 sections gives 25.
        /// </summary>
        private void UpdateCurrentPreviewAcquisitionProgress()
        {
            var numberPreviewsCompleted = 0.0;
            // The completed count is a double, so the division below is floating point. With zero
            // found sections the result is NaN, and AllPreviewsCompleted stays false.
            var numberPreviewsTotal = workflow.FoundSections.Count;

            var lookupDictionary = workflow.GetSectionPreviewLUT();
            foreach (var lookupEntry in lookupDictionary)
            {
                if (layersManagerService.FindLayer(lookupEntry.Value) is ITileLayer tempTileLayer
                    && tempTileLayer.AllTilesAreAcquired)
                {
                    numberPreviewsCompleted++;
                }
            }

            AllPreviewsProgress = numberPreviewsCompleted / numberPreviewsTotal * 100;
            // Exactly 100 is reached only when the acquired count equals the section count,
            // because n divided by n is exactly 1.
            AllPreviewsCompleted = AllPreviewsProgress == 100;
        }

        /// <summary>
        /// Removes table entries whose layer no longer exists, then saves the pruned table.
        /// </summary>
        private void VerifyPreviewAndPatternLinkingWithProject()
        {
            var lookupTable = workflow.GetSectionPreviewLUT();

            // Iterating a ToList snapshot lets entries be removed from the table inside the loop.
            foreach (var lookupTableEntry in lookupTable.ToList())
            {
                var tileLayer = layersManagerService.FindLayer(lookupTableEntry.Value);
                if (tileLayer == null)
                {
                    lookupTable.Remove(lookupTableEntry.Key);
                }
            }

            arrayTomoWorkflowStateService.SaveSectionPreviewLinking(workflow.ATLayerGroup, lookupTable);
        }

        /// <summary>
        /// Treats the first table entry as the template. Its section becomes the selection, and its
        /// layer becomes the template if it is a tile layer. An empty table clears the template but
        /// keeps the current selection.
        /// </summary>
        private void CheckIfSelectedSectionPreviewCreated()
        {
            var lookupTable = workflow.GetSectionPreviewLUT();

            if (lookupTable.Count > 0)
            {
                SelectedSection = lookupTable.First().Key;
                TemplateSectionPreview = layersManagerService.FindLayer(lookupTable.First().Value) as ITileLayer;
            }
            else
            {
                TemplateSectionPreview = null;
            }

            // True only when a template exists and all of its tiles are acquired.
            FirstSectionPreviewCompleted = TemplateSectionPreview != null && TemplateSectionPreview.AllTilesAreAcquired;
        }

        /// <summary>
        /// Returns true at the first table entry whose layer has all tiles acquired. An empty table
        /// gives false.
        /// </summary>
        private bool IsAnyPreviewAcquired()
        {
            var lookupTable = workflow.GetSectionPreviewLUT();
            foreach (var lookupTablePair in lookupTable.Where(lookupTablePair => (layersManagerService.FindLayer(lookupTable[lookupTablePair.Key]) as ITileLayer).AllTilesAreAcquired))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Optionally deletes the listed preview layers and optionally clears the table and preview
        /// group, then recomputes step state. A null or empty table returns at once without
        /// recomputing.
        /// </summary>
        private void ClearExistingSectionPreviewData(Dictionary<IAnnotationLayer, Guid> previewLut, bool delete = false, bool deleteLayerGroup = false)
        {
            if (previewLut == null || previewLut.Count == 0)
            {
                return;
            }

            if (delete)
            {
                using (var waitingDialogViewModel = dialogService.ShowWaitingDialog("Clearing Old Previews. Please wait...",
                    "Clearing Previews"))
                {
                    var layersWiped = 0;
                    foreach (var guid in previewLut.Values)
                    {
                        layerDeletionHelper.TryDeleteLayer(guid);
                        layersWiped++;
                        // Progress is the share of layers handled. Example: 2 of 8 gives 25.
                        waitingDialogViewModel.Content.UpdateProgress(100.0 * layersWiped / previewLut.Values.Count);
                    }
                }
            }

            // Clearing the group also empties and saves the table, forgets the group and
            // re-derives the template and progress from the now empty table.
            if (deleteLayerGroup)
            {
                previewLut.Clear();
                arrayTomoWorkflowStateService.SaveSectionPreviewLinking(workflow.ATLayerGroup, previewLut);
                if (workflow.ATSectionPreviewGroup != null)
                {
                    layerDeletionHelper.TryDeleteLayer(workflow.ATSectionPreviewGroup.Guid);
                    workflow.ATSectionPreviewGroup = null;
                }
                CheckIfSelectedSectionPreviewCreated();
                UpdateCurrentPreviewAcquisitionProgress();
            }

            // Runs after either option so the flags and completion match the remaining layers.
            DetermineStepState();
        }

        #endregion
    }
}
