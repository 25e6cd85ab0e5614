/*
 * Runs the tile set array creation step. It reports whether the AT layer group already holds a
 * tile set array, which sets IsCompleted, and whether new arrays can be created, which sets
 * CanCreateTileSets. The creation itself is delegated to the tile set array creation service.
 * Layer add and remove events restart a one-shot 500 ms timer, and the step state is recomputed
 * only when that timer elapses. Dispose detaches the layer handlers and disposes the timer.
 */
using System;
using System.Linq;
using System.Timers;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class CreateTileSetArraysStep : ArrayTomoWorkflowStep, IDisposable
    {
        private readonly ILayersManagerService layersManagerService;
        private readonly IMicroscopeManager microscopeManager;
        private readonly ITileLayerManager tileLayerManager;
        private readonly ITileSetArrayCreationService tileSetArrayCreationService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        private readonly Timer tileSetArrayExistenceCheckTimer;
        private bool canCreateTileSets;

        public bool CanCreateTileSets
        {
            get
            {
                return canCreateTileSets;
            }
            set
            {
                // The change event is raised on every assignment, even when the value is
                // unchanged, so each DetermineStepState call on the current step notifies
                // listeners.
                canCreateTileSets = value;
                TriggerChange(CanCreateTileSetsChanged);
            }
        }
        public event EventHandler CanCreateTileSetsChanged;

        public CreateTileSetArraysStep(ILayersManagerService layersManagerService, IMicroscopeManager microscopeManager, 
                                       ITileLayerManager tileLayerManager, ITileSetArrayCreationService tileSetArrayCreationService,
                                       IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService,
                                       IArrayTomoWorkflow workflow, IArrayTomoLayerHelper arrayTomoLayerHelper,
                                       IDialogService dialogService, IDialogFactoryService dialogFactoryService,
                                       IArrayTomoCleanUpService arrayTomoCleanUpService, IATLoggingService loggingService)
            : base("Create Tile Set Arrays", workflow, arrayTomoLayerHelper, dialogService, dialogFactoryService, arrayTomoCleanUpService, loggingService)
        {
            this.layersManagerService = layersManagerService;
            this.microscopeManager = microscopeManager;
            this.tileLayerManager = tileLayerManager;
            this.tileSetArrayCreationService = tileSetArrayCreationService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            // With AutoReset false the timer fires once per Start, after 500 ms.
            tileSetArrayExistenceCheckTimer = new Timer(500);
            tileSetArrayExistenceCheckTimer.AutoReset = false;
            // System.Timers.Timer raises Elapsed on a thread pool thread, so DetermineStepState
            // and the change events it raises then run off the thread that raised the layer event.
            tileSetArrayExistenceCheckTimer.Elapsed += EnoughTimePassedToCheckForLayerState;
            layersManagerService.LayerAdded += layerAddedOrRemoved;
            layersManagerService.LayerRemoved += layerAddedOrRemoved;
        }

        public override void DetermineStepState()
        {
            // When this is not the current step nothing is recalculated, and the previous
            // IsCompleted and CanCreateTileSets values remain.
            if (IsCurrentStep)
            {
                IsCompleted = CheckIfTileSetArrayExists();
                // Creation is refused when there are no sections, even with a connected
                // microscope. Count() enumerates every section just to test for one.
                CanCreateTileSets = tileLayerManager != null && microscopeManager != null && microscopeManager.IsConnected
                                    && arrayTomoLayerHelper.GetAllSections().Count() > 0;
            }
        }

        protected override void OnStepSelected()
        {
            DetermineStepState();
        }

        public void CreateTileSetPerSection()
        {
            tileSetArrayCreationService.CreateTileSetArray();
        }

        /// <summary>
        /// Checks if the tile array group exists in the AT group 
        /// </summary>
        private bool CheckIfTileSetArrayExists()
        {
            // Only direct children of workflow.ATLayerGroup are inspected. The result is false
            // when this is not the current step, when the group is null, or when no child is a
            // TilesetArrayGroup.
            if (IsCurrentStep)
            {
                var atLayerGroup = workflow.ATLayerGroup;
                if (atLayerGroup != null)
                {
                    foreach (var layer in atLayerGroup.Layers)
                    {
                        if (arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(layer) == ArrayTomoLayerType.TilesetArrayGroup)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any time a layer gets added or removed, can't cause we trigger event in sections and other places
        /// So since we don't know their order, and triggering this each time actually make it a bit slower
        /// We can use a timer
        /// </summary>
        private void layerAddedOrRemoved(object sender, LayerEventArgs e)
        {
            if (IsCurrentStep && e.Layer != null)
            {
                var layerGroup = e.Layer as ILayerGroup;
                // Only group layers that are not tile layers restart the timer. Plain layers and
                // tile layers never trigger a recheck.
                if (layerGroup != null && !(layerGroup is ITileLayer))
                {
                    // Stopping before starting resets the countdown. Changes at 0, 200 and 400 ms
                    // produce a single check at about 900 ms.
                    tileSetArrayExistenceCheckTimer.Stop();
                    tileSetArrayExistenceCheckTimer.Start();
                }
            }
        }

        private void EnoughTimePassedToCheckForLayerState(object sender, ElapsedEventArgs e)
        {
            DetermineStepState();
        }

        #region IDISPOSE
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag makes repeated Dispose calls do nothing after the first one.
            if (!disposedValue)
            {
                if (disposing)
                {
                    layersManagerService.LayerAdded -= layerAddedOrRemoved;
                    layersManagerService.LayerRemoved -= layerAddedOrRemoved;
                    tileSetArrayExistenceCheckTimer.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
