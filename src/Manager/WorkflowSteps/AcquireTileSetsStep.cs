/*
 * Runs the array tile set acquisition step. It finds the tile set array groups under the current
 * sample array group that still have unacquired tiles. It turns the arrays the caller picks into
 * an ordered list of tile layer Guids and queues them with the acquisition request service. It
 * also keeps CanAcquire and JobRunning in step with the microscope and the job director. Layer,
 * project and job director notifications become this step's own events, but only while it is the
 * current step. DetermineStepState refreshes CanAcquire and republishes the available arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class AcquireTileSetsStep : ArrayTomoWorkflowStep
    {
        private readonly IAcquisitionRequestService acquisitionRequestService;
        private readonly IDispatcherService dispatcherService;
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly IMicroscopeManager microscopeManager;
        private readonly IArrayTomoDataService arrayTomoDataService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        /// <summary>
        /// These back JobRunning and CanAcquire, whose setters raise their change events only when
        /// the value actually changes, so assigning the same value again stays silent.
        /// </summary>
        private bool jobRunning;
        private bool canAcquire;

        public event EventHandler<AvailableTileSetArraysChangedEventArgs> AvailableTileSetArraysChanged;
        public event EventHandler<TileSetArrayAddedEventArgs> TileSetArrayAdded;
        public event EventHandler<TileSetArrayRemovedEventArgs> TileSetArrayRemoved;

        public bool JobRunning
        {
            get
            {
                return jobRunning;
            }
            set
            {
                if (jobRunning != value)
                {
                    jobRunning = value;
                    TriggerChange(JobRunningChanged);
                }
            }
        }
        public event EventHandler JobRunningChanged;

        public bool CanAcquire
        {
            get
            {
                return canAcquire;
            }
            set
            {
                if (canAcquire != value)
                {
                    canAcquire = value;
                    TriggerChange(CanAcquireChanged);
                }
            }
        }

        public bool AcquireBySection { get; internal set; }

        public event EventHandler CanAcquireChanged;

        public AcquireTileSetsStep(
            IArrayTomoWorkflow workflow,
            IAcquisitionRequestService acquisitionRequestService,
            IDispatcherService dispatcherService,
            IAcquisitionJobDirector jobDirector,
            ILayersManagerService layersManagerService,
            IProjectManagerService projectManagerService, 
            IArrayTomoDataService arrayTomoDataService,
            IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService,
            IMicroscopeManager microscopeManager,
            IArrayTomoLayerHelper arrayTomoLayerHelper,
            IDialogService dialogService,
            IDialogFactoryService dialogFactoryService,
            IArrayTomoCleanUpService arrayTomoCleanUpService,
            IATLoggingService loggingService)
            : base("Array Tile Set Acquisition", workflow, arrayTomoLayerHelper, dialogService, dialogFactoryService, arrayTomoCleanUpService, loggingService)
        {
            this.acquisitionRequestService = acquisitionRequestService;
            this.dispatcherService = dispatcherService;
            this.jobDirector = jobDirector;
            this.microscopeManager = microscopeManager;
            this.arrayTomoDataService = arrayTomoDataService;
            this.layersManagerService = layersManagerService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            // These subscriptions stay attached for the object's lifetime, and each handler checks
            // IsCurrentStep itself, so notifications that arrive while another step is active are
            // dropped.
            jobDirector.StateChanged += JobDirectorOnStateChanged;
            projectManagerService.CurrentProjectChanged += (o, e) => UpdateAvailableTileSetArrays();
            layersManagerService.LayerAdded += AcquireTileSetsStep_LayerAdded;
            layersManagerService.LayerBeingRemoved += AcquireTileSetsStep_LayerBeingRemoved;
            // The step is marked completed at construction and is never reset here, so it is
            // completed whether or not any tiles have been acquired.
            IsCompleted = true;
        }

        private void AcquireTileSetsStep_LayerBeingRemoved(object sender, LayerEventArgs e)
        {
            // This runs on LayerBeingRemoved rather than after removal, and only groups the
            // identifier classifies as TilesetArrayGroup are reported to subscribers.
            if (IsCurrentStep && e.Layer is ILayerGroup && arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(e.Layer) == ArrayTomoLayerType.TilesetArrayGroup)
            {
                // The event is raised through the dispatcher service instead of directly on the
                // thread that raised the layer notification.
                dispatcherService.Invoke(() => TileSetArrayRemoved?.Invoke(this, new TileSetArrayRemovedEventArgs((ILayerGroup)e.Layer)));
            }
        }

        private void AcquireTileSetsStep_LayerAdded(object sender, LayerEventArgs e)
        {
            if (IsCurrentStep && e.Layer is ILayerGroup && arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(e.Layer) == ArrayTomoLayerType.TilesetArrayGroup)
            {
                dispatcherService.Invoke(() => TileSetArrayAdded?.Invoke(this, new TileSetArrayAddedEventArgs((ILayerGroup)e.Layer)));
            }
        }

        public override void DetermineStepState()
        {
            // CanAcquire is false when no microscope manager was supplied or when it is not
            // connected.
            CanAcquire = microscopeManager != null && microscopeManager.IsConnected;
            UpdateAvailableTileSetArrays();
        }

        public IList<ILayerGroup> GetAvailableTileSetArrays()
        {
            List<ILayerGroup> availableTileSetArrays = new List<ILayerGroup>();
            ILayerGroup sampleArrayGroup = arrayTomoLayerHelper.CurrentSampleArrayGroup;
            if (sampleArrayGroup != null)
            {
                foreach (var childLayer in sampleArrayGroup.Layers)
                {
                    if (childLayer is ILayerGroup tileArrayGroup)
                    {
                        if (arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(childLayer) == ArrayTomoLayerType.TilesetArrayGroup)
                        {
                            // An array is available when at least one of its ITileLayer children
                            // still has unacquired tiles. Other children are ignored, so an array
                            // group with no tile layers is left out.
                            bool allTilesAreAcquired = true;
                            foreach (var tileSet in tileArrayGroup.Layers)
                            {
                                if (tileSet is ITileLayer tileLayer)
                                {
                                    if (!tileLayer.AllTilesAreAcquired)
                                    {
                                        allTilesAreAcquired = false;
                                        break;
                                    }
                                }
                            }
                            if (!allTilesAreAcquired)
                            {
                                availableTileSetArrays.Add(tileArrayGroup);
                            }
                        }
                    }
                }
            }
            return availableTileSetArrays;
        }

        public void AcquireTileSetArrays(bool bySection, IEnumerable<ILayerGroup> orderedTileSetArrays)
        {
            // Any exception from ordering or queuing is passed to ReportAndShowError instead of
            // propagating to the caller.
            try
            {
                // For arrays A and B over sections s1 and s2, bySection gives section-major order
                // A1, B1, A2, B2. Otherwise each array is sorted on its own and the results are
                // concatenated, giving A1, A2, B1, B2.
                var tileGuids = bySection
                    ? SortTileSetsBySection(orderedTileSetArrays)
                    : orderedTileSetArrays.SelectMany(tileSetArray => SortTileSetsBySection(new[] { tileSetArray })).ToList();
                acquisitionRequestService.RequestQueue(tileGuids);
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to acquire tile set array.", ex);
            }
        }

        private List<Guid> SortTileSetsBySection(IEnumerable<ILayerGroup> orderedTileSetArrays)
        {
            List<Guid> tileGuids = new List<Guid>();
            // Sections are visited in the order GetAllSections yields them. Within a section,
            // arrays follow the caller's order, and each array adds at most one tile layer.
            foreach (var section in arrayTomoLayerHelper.GetAllSections())
            {
                var parameters = arrayTomoDataService.GetParameters(section);

                foreach (var tileSetArray in orderedTileSetArrays)
                {
                    foreach (var layer in parameters.Layers)
                    {
                        // Only the first parameter layer whose parent is this array is considered.
                        // If its tile layer is not found, is not an ITileLayer, or is fully
                        // acquired, the array adds nothing for this section.
                        if (tileSetArray.Guid == layer.ParentLayerGuid)
                        {
                            ITileLayer tile = layersManagerService.FindLayer(layer.LayerGuid) as ITileLayer;
                            if (tile == null || tile.AllTilesAreAcquired)
                            {
                                break;
                            }
                            tileGuids.Add(tile.Guid);
                            break;
                        }
                    }
                }
            }

            return tileGuids;
        }

        private void JobDirectorOnStateChanged(object sender, EventArgs eventArgs)
        {
            if (IsCurrentStep)
            {
                // Any director state other than Ready counts as running. Changes that arrive while
                // another step is current are dropped, so JobRunning can lag until the next state
                // change.
                JobRunning = jobDirector.State != GeneralState.Ready;
            }
        }

        private void UpdateAvailableTileSetArrays()
        {
            if (IsCurrentStep)
            {
                // The list is recomputed from the layer tree on every call, so subscribers always
                // get a fresh snapshot.
                AvailableTileSetArraysChanged?.Invoke(this, new AvailableTileSetArraysChangedEventArgs(GetAvailableTileSetArrays()));
            }
        }
    }
}
