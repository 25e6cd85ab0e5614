/*
 * Runs an ordered list of workflow steps over the current sample array layer group and saves
 * per-group progress through the workflow state service. StartWorkflow clears the in-memory state,
 * reloads saved state when a group exists, deletes any saved refinement preview group and asks to
 * make the first step current. MoveNext and MovePrevious walk the step list and pass over steps
 * whose SkipStep is true, and the current step may veto each move. Steps subscribe to
 * CurrentStepChanged to learn when they gain or lose focus. While this workflow is running, added
 * or removed annotation layers rebuild the cached section list, and EndWorkflow saves the mode,
 * restores section colours and resets the viewer control.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow
{
    public class ArrayTomoWorkflow : IArrayTomoWorkflow, IWorkflow
    {
        #region Private Readonly Fields

        private readonly IViewerInteractionService viewerInteractionService;
        private readonly IWorkflowService workflowService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IArrayTomoLayerHelper arrayTomoHelper;
        private readonly IArrayTomoWorkflowStateService arrayTomoWorkflowStateService;
        private readonly IArrayTomoCleanUpService arrayTomoCleanUpService;
        private readonly IDialogService dialogService;
        private readonly ILayerDeletionHelper layerDeletionHelper;

        #endregion Private Readonly Fields


        #region Private Static Readonly Fields

        /// <summary>
        /// Constant identity returned by Id, the same for every instance.
        /// </summary>
        private static readonly Guid workflowId = new Guid("56C6C430-FB18-438C-9F1A-62341C48F68D");

        #endregion Private Static Readonly Fields

        #region Private Fields

        /// <summary>
        /// Cache of section layers, rebuilt by CheckForFoundSections; the FoundSections getter
        /// hands out copies of it.
        /// </summary>
        private List<IAnnotationLayer> foundSections = new List<IAnnotationLayer>();
        /// <summary>
        /// Set at the end of StartWorkflow and cleared by EndWorkflow; until it is set,
        /// NextStepAvailable and PreviousStepAvailable return false.
        /// </summary>
        private bool workflowInitialized = false;
        private SectionDetectionMode sectionDetectionMode;
        private ATPatternImage overviewPatternImage = null;
        private ILayerGroup currentATLayerGroup = null;
        private ILayerGroup aTSectionPreviewGroup = null;
        private ILayerGroup aTSectionRefinementPreviewGroup = null;
        private bool skipRefinementProcess = false;

        #endregion Private Fields

        #region Public Properties

        #region IWorkflow Properties

        /// <summary>
        /// Counts as running only while the workflow service reports this very instance as its
        /// current workflow; the layer event handler and IsCurrentStep in the steps depend on it.
        /// </summary>
        public bool WorkflowRunning => this.workflowService.CurrentWorkflow == this;

        public bool CanStartWorkflow => true;

        public string CantStartWorkflowReason => string.Empty;

        public Guid Id => workflowId;

        public Guid PluginGuid => PluginGuidHolder.Guid;

        public IEnumerable<IWorkflowStep> Steps { get; set; }

        public string NameUid => "ArrayTomography.Workflow.Name";

        public string DescriptionUid => "ArrayTomography.Workflow.Description";

        public IWorkflowStep CurrentStep { get; set; }

        public event EventHandler<StepChangedEventArgs> CurrentStepChanged;

        public event EventHandler WorkflowFinished;

        public event EventHandler WorkflowClosed;

        public event EventHandler SkipRefinementProcessChanged;

        #endregion IWorkflow Properties

        public SectionDetectionMode SectionDetectionMode
        {
            get
            {
                // Reading also syncs the saved copy: if the group's stored mode differs from the
                // cached field, the field is written back, so after a switch to a group with
                // another stored mode the cached mode wins.
                if (ATLayerGroup != null && arrayTomoWorkflowStateService.GetSectionDetectionMode(ATLayerGroup) != sectionDetectionMode)
                {
                    arrayTomoWorkflowStateService.SaveSectionDetectionMode(ATLayerGroup, sectionDetectionMode);
                }
                return sectionDetectionMode;
            }
            set
            {
                // The field is kept even without a group, so a later read persists it once a group
                // resolves.
                sectionDetectionMode = value;
                if (ATLayerGroup != null)
                {
                    arrayTomoWorkflowStateService.SaveSectionDetectionMode(ATLayerGroup, sectionDetectionMode);
                }
            }
        }

        public List<SearchImageData> SelectedSearchImages { get; set; }


        public ATPatternImage OverviewPatternImage
        {
            get => this.overviewPatternImage;
            set
            {
                this.overviewPatternImage = value;
                // Every assignment, null included, is written through to the saved state for
                // whatever group ATLayerGroup resolves to at that moment.
                arrayTomoWorkflowStateService.SavePatternImageDataForSample(ATLayerGroup, overviewPatternImage);
            }
        }

        public List<IAnnotationLayer> FoundSections
        {
            // Returns a new list on each read, so callers that iterate it are unaffected when
            // layer events clear or replace the cache; the setter, by contrast, keeps the given
            // list itself.
            get => this.foundSections.ToList();
            set => this.foundSections = value;
        }

        /// <summary>
        /// Has no backing field: both accessors go straight to the saved state, so the value reads
        /// false with no group and a write with no group is dropped.
        /// </summary>
        public bool HasOrderedSections
        {
            get => CheckIfSectionsHaveBeenOrdered();
            set => SaveSectionOrderStatus(value);
        }

        public ILayerGroup ATLayerGroup
        {
            get
            {
                // Re-resolves when nothing is cached or the cached group is no longer found by the
                // layer manager, for example after it was deleted; the helper's current group may
                // itself be null.
                if (currentATLayerGroup == null || this.layersManagerService.FindLayer(currentATLayerGroup.Guid) == null)
                {
                    currentATLayerGroup = arrayTomoHelper.CurrentSampleArrayGroup;
                }
                return currentATLayerGroup;
            }
        }

        /// <summary>
        /// Maps each section layer to the Guid of its preview; with no group an empty, unsaved
        /// dictionary is returned.
        /// </summary>
        public Dictionary<IAnnotationLayer, Guid> GetSectionPreviewLUT()
        {
            if (ATLayerGroup != null)
            {
                return arrayTomoWorkflowStateService.GetWorkflowStateData(ATLayerGroup).SectionPreviewLUT;
            }
            return new Dictionary<IAnnotationLayer, Guid>();
        }

        public void AddSectionPreview(IAnnotationLayer sectionLayer, Guid previewGuid)
        {
            if (ATLayerGroup != null)
            {
                // Edits the saved dictionary in place and then saves it back, so a second call for
                // the same section overwrites its Guid instead of adding a duplicate key.
                var previewLUT = arrayTomoWorkflowStateService.GetWorkflowStateData(ATLayerGroup).SectionPreviewLUT;

                if (previewLUT.ContainsKey(sectionLayer))
                {
                    previewLUT[sectionLayer] = previewGuid;
                }
                else
                {
                    previewLUT.Add(sectionLayer, previewGuid);
                }
                arrayTomoWorkflowStateService.SaveSectionPreviewLinking(ATLayerGroup, previewLUT);
            }
        }

        public ILayerGroup ATSectionPreviewGroup
        {
            get => this.aTSectionPreviewGroup;
            set
            {
                aTSectionPreviewGroup = value;
                arrayTomoWorkflowStateService.SaveSectionPreviewLayergroup(ATLayerGroup, aTSectionPreviewGroup);
            }
        }

        public ILayerGroup ATSectionRefinementPreviewGroup
        {
            get => this.aTSectionRefinementPreviewGroup;
            set
            {
                aTSectionRefinementPreviewGroup = value;
                arrayTomoWorkflowStateService.SaveSectionRefinementPreviewLayergroup(ATLayerGroup, aTSectionRefinementPreviewGroup);
            }
        }

        public bool SkipRefinementProcess
        {
            get => skipRefinementProcess;
            set
            {
                // Raises the event on every assignment, even when the value is unchanged.
                skipRefinementProcess = value;
                SkipRefinementProcessChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion Public Properties

        #region Constructor

        public ArrayTomoWorkflow(
            IViewerInteractionService viewerInteractionService,
            IWorkflowService workflowService,
            ILayersManagerService layersManagerService,
            IArrayTomoLayerHelper arrayTomoHelper,
            IArrayTomoWorkflowStateService arrayTomoWorkflowStateService,
            IArrayTomoCleanUpService arrayTomoCleanUpService,
            IDialogService dialogService,
            ILayerDeletionHelper layerDeletionHelper)
        {
            this.viewerInteractionService = viewerInteractionService;
            this.workflowService = workflowService;
            this.layersManagerService = layersManagerService;
            this.arrayTomoHelper = arrayTomoHelper;
            this.arrayTomoWorkflowStateService = arrayTomoWorkflowStateService;
            this.arrayTomoCleanUpService = arrayTomoCleanUpService;
            this.dialogService = dialogService;
            this.layerDeletionHelper = layerDeletionHelper;

            SelectedSearchImages = new List<SearchImageData>();
            FoundSections = new List<IAnnotationLayer>();

            // Both events share one handler, which only acts while this workflow is running.
            layersManagerService.LayerRemoved += LayerAddedOrRemoved;
            layersManagerService.LayerAdded += LayerAddedOrRemoved;
        }

        #endregion Constructor

        #region IWorkflow Methods
        public void StartWorkflow()
        {
            workflowService.ChangePanelSize(RequestedWorkflowPanelSize.Default);
            // Clears fields directly, without writing to the state service, before the saved state
            // is loaded below.
            ResetWorkflowState();

            if (ATLayerGroup != null)
            {
                DetermineWorkflowState();
            }

            // A refinement preview group restored from saved state is removed from the layers, and
            // the setter also clears the saved reference.
            if (ATSectionRefinementPreviewGroup != null)
            {
                layersManagerService.DeleteLayer(ATSectionRefinementPreviewGroup);
                ATSectionRefinementPreviewGroup = null;
            }

            // Steps must be set and hold at least one step: ToList throws on null and steps[0]
            // throws on an empty list.
            var steps = Steps.ToList();
            // If a step is still current from an earlier run, its RequestLeaveStep can refuse, and
            // that step then stays current.
            MakeCurrentStep(steps[0], WorkflowStepDirection.Up);
            // Unlocks every step already marked completed so the user can go back to it; other
            // steps keep their lock state.
            for (int i = 0; i < steps.Count; i++)
            {
                if (steps[i].IsCompleted)
                {
                    steps[i].IsLocked = false;
                }
            }

            this.workflowInitialized = true;
        }
        
        public void CheckForFoundSections()
        {
            // With no group the cache ends empty; with one it takes the helper's full section
            // list.
            this.foundSections.Clear();
            if (ATLayerGroup != null)
            {
                this.foundSections = this.arrayTomoHelper.GetAllSections().ToList();
            }
        }

        public async Task<bool> ResetAllATData()
        {
            if (ATLayerGroup != null)
            {
                // The deletion runs on a worker task so the waiting dialog stays up until the
                // group is gone.
                using (this.dialogService.ShowWaitingDialog("Clearing Data. Please wait...", "Clearing Data"))
                {
                    await Task.Factory.StartNew(() =>
                    {
                        // TryDeleteLayer does not mark the end of the deletion; the worker blocks
                        // on this event until the clean-up service raises SampleArrayGroupDeleted,
                        // and only then drops the cached group and sections.
                        var waitForDelete = new System.Threading.AutoResetEvent(false);
                        EventHandler sampleArrayGroupDeleted = (sender, e) => { waitForDelete.Set(); };
                        arrayTomoCleanUpService.SampleArrayGroupDeleted += sampleArrayGroupDeleted;
                        layerDeletionHelper.TryDeleteLayer(ATLayerGroup);
                        waitForDelete.WaitOne();
                        arrayTomoCleanUpService.SampleArrayGroupDeleted -= sampleArrayGroupDeleted;
                        // Clearing the cached group makes the next ATLayerGroup read resolve again
                        // from the helper.
                        currentATLayerGroup = null;
                        this.foundSections.Clear();
                    });
                }
            }
            // Returns true in every case, also when there was no group to delete.
            return true;
        }

        public void EndWorkflow(bool interupt)
        {
            // Lets the current step close first, before sections are pinned and recoloured.
            if (CurrentStep is ArrayTomoWorkflowStep arrayStep)
            {
                arrayStep.EndStep();
            }

            if (this.ATLayerGroup != null)
            {
                this.arrayTomoWorkflowStateService.SaveSectionDetectionMode(ATLayerGroup, this.SectionDetectionMode);
                // Every annotation layer in the helper's current section group gets NoMovement,
                // whether or not the workflow was interrupted.
                foreach (ILayer layer in arrayTomoHelper.CurrentSectionGroup.Layers)
                {
                    if (layer is IAnnotationLayer annotationLayer)
                    {
                        annotationLayer.Permissions = Maps.Plugins.DataTypes.LayerPermission.NoMovement;
                    }
                }
            }

            if (foundSections.Count > 0)
            {
                // Iterates a copy from FoundSections, so layer events during recolouring cannot
                // alter the loop.
                foreach (IAnnotationLayer section in FoundSections)
                {
                    section.Color = arrayTomoHelper.DefaultSectionColor;
                }
            }

            this.viewerInteractionService.RequestResetToDefaultControl();

            // Only an interrupted end raises WorkflowClosed; a normal end is signalled by
            // WorkflowFinished from MoveNext.
            if (interupt)
            {
                WorkflowClosed?.Invoke(this, EventArgs.Empty);
            }
            this.workflowInitialized = false;
        }

        public void MoveNext()
        {
            // When no later non-skipped step exists, WorkflowFinished is raised instead of a move;
            // a veto from the current step leaves everything as it was and raises nothing.
            var nextStep = GetNextAvailableStep();

            if (nextStep != null)
            {
                MakeCurrentStep(nextStep, WorkflowStepDirection.Down);
            }
            else
            {
                OnWorkflowFinished();
            }
        }

        public bool NextStepAvailable()
        {
            // Short-circuits on workflowInitialized, so CurrentStep is only read after a start;
            // moving forward also needs the current step completed.
            return workflowInitialized
                && CurrentStep.IsCompleted;
        }

        public void MovePrevious()
        {
            var prevStep = GetPreviousAvailableStep();

            if (prevStep != null)
            {
                MakeCurrentStep(prevStep, WorkflowStepDirection.Up);
            }
        }

        public bool PreviousStepAvailable()
        {
            // True for any step past the first, even if every earlier step is skipped, in which
            // case MovePrevious finds nothing and does nothing.
            return workflowInitialized
                && Steps.ToList().IndexOf(CurrentStep) > 0;
        }
        #endregion IWorkflow Methods

        #region IArrayTomoWorkflow methods

        public void LockAllKnownSections()
        {
            // Iterates the copy from FoundSections; Unlock below does the same.
            foreach (var section in FoundSections)
            {
                arrayTomoHelper.LockSection(section);
            }
        }

        public void UnlockAllKnownSections()
        {
            foreach (var section in FoundSections)
            {
                arrayTomoHelper.UnlockSection(section);
            }
        }

        #endregion IArrayTomoWorkflow methods

        #region Event Handlers

        private void LayerAddedOrRemoved(object sender, LayerEventArgs e)
        {
            // Any added or removed annotation layer causes a full rebuild of the section cache.
            if (this.WorkflowRunning && e.Layer is IAnnotationLayer)
            {
                CheckForFoundSections();
            }
        }

        #endregion Event Handlers

        #region Private Methods

        private IWorkflowStep GetNextAvailableStep()
        {
            IWorkflowStep nextStep = null;
            var steps = Steps.ToList();
            // Example: with steps A, B, C, D, current B and C skipped, the result is D; with
            // current D it is null. If CurrentStep is not in the list, IndexOf gives -1 and the
            // search starts at A.
            int index = steps.IndexOf(CurrentStep);

            if (index < steps.Count)
            {
                for (int i = index + 1; i < steps.Count; i++)
                {
                    if (!steps[i].SkipStep)
                    {
                        nextStep = steps[i];
                        break;
                    }
                }
            }
            return nextStep;
        }

        private IWorkflowStep GetPreviousAvailableStep()
        {
            IWorkflowStep prevStep = null;
            var steps = Steps.ToList();
            // Example: with steps A, B, C, current C and B skipped, the result is A; at index 0 or
            // when CurrentStep is not found the result is null.
            int index = steps.IndexOf(CurrentStep);

            if (index > 0)
            {
                for (int i = index - 1; i >= 0; i--)
                {
                    if (!steps[i].SkipStep)
                    {
                        prevStep = steps[i];
                        break;
                    }
                }
            }
            return prevStep;
        }

        private void MakeCurrentStep(IWorkflowStep targetStep, WorkflowStepDirection direction)
        {
            bool allowTransition = true;
            if (CurrentStep != null)
            {
                // The current step decides whether it may be left in this direction; the target
                // step has no say.
                allowTransition = CurrentStep.RequestLeaveStep(direction);
            }

            if (allowTransition)
            {
                // The target is unlocked before it becomes current, so the step being shown is
                // never locked.
                targetStep.IsLocked = false;
                CurrentStep = targetStep;
                // Raised after CurrentStep is set, so every step's handler sees the new current
                // step when it runs.
                OnCurrentStepChanged(direction);
            }
        }

        private void OnCurrentStepChanged(WorkflowStepDirection direction)
        {
            this.CurrentStepChanged?.Invoke(this, new StepChangedEventArgs(direction));
        }

        private void OnWorkflowFinished()
        {
            this.WorkflowFinished?.Invoke(this, EventArgs.Empty);
        }

        private void SaveSectionOrderStatus(bool status)
        {
            if (ATLayerGroup != null)
            {
                arrayTomoWorkflowStateService.SaveSectionOrderStatus(ATLayerGroup, status);
            }
        }

        /// <summary>
        /// Section detection mode and the skip-refinement flag are not reset here and carry over
        /// between starts.
        /// </summary>
        private void ResetWorkflowState()
        {
            SelectedSearchImages = new List<SearchImageData>();
            overviewPatternImage = null;
            foundSections = new List<IAnnotationLayer>();
            aTSectionPreviewGroup = null;
            aTSectionRefinementPreviewGroup = null;
        }

        private void DetermineWorkflowState()
        {
            // Sections are loaded first so that the LockAllKnownSections call below has a list to
            // work on.
            CheckForFoundSections();
            var workflowState = arrayTomoWorkflowStateService.GetWorkflowStateData(ATLayerGroup);

            // These go through the property setters, so each loaded value is also written back to
            // the state service.
            OverviewPatternImage = workflowState.OverviewPatternImage;
            HasOrderedSections = workflowState.SectionOrderComplete;
            ATSectionPreviewGroup = workflowState.SectionPreviewGroup;
            ATSectionRefinementPreviewGroup = workflowState.SectionRefinementPreviewGroup;
            SectionDetectionMode = workflowState.DetectionMode;

            LockAllKnownSections();
        }

        private bool CheckIfSectionsHaveBeenOrdered()
        {
            return ATLayerGroup != null && arrayTomoWorkflowStateService.GetWorkflowStateData(ATLayerGroup).SectionOrderComplete;
        }

        #endregion Private Methods
    }
}
