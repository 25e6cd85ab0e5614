/*
 * Follows the layer selection and the job director state to expose tileset array flags, and sends
 * queue or dequeue requests for every child of the selected tileset array. When a tileset or a
 * tileset array group is selected, the tile layers of that array are passed to a
 * TileLayerCollectionController, which holds the ApplyChangesMode. On an online tool, each tileset
 * array is also registered with a sync service, and the returned id is kept per group so that
 * later tilesets join the same collection. These registrations are cleared on every project
 * change. Dispose detaches the three handlers that the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public sealed class TileSetArrayService : ITileSetArrayService, IDisposable
    {
        #region Fields

        private readonly ISelectionService selectionService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IApplicationService applicationService;
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly IAcquisitionRequestService acquisitionRequestService;
        private readonly ITileLayerCollectionSyncService tileLayerCollectionSyncService;
        private readonly IATLoggingService loggingService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        private readonly ITileSetArraySelectionService tileSetArraySelectionService;

        /// <summary>
        /// Maps each registered tileset array group to the id returned by SyncLayers. It is filled
        /// only on an online tool and emptied on every project change.
        /// </summary>
        private readonly Dictionary<ILayerGroup, Guid> tileSetArraySyncDictionary = new Dictionary<ILayerGroup, Guid>();

        private readonly TileLayerCollectionController tileSetPropertyController;
        private bool projectLoaded;
        /// <summary>
        /// This is fixed at construction; when it is false, both registration methods return at
        /// once and nothing is synchronized.
        /// </summary>
        private readonly bool runningOnOnlineTool;

        private bool anyTilesetsAcquiredYet = false;
        private bool tilesetSelected = false;
        private bool jobRunning = false;

        #endregion

        /// <summary>
        /// This flag, like the next two, raises its change event only when the value actually
        /// changes.
        /// </summary>
        public bool AnyTilesetsAcquiredYet
        {
            get { return anyTilesetsAcquiredYet; }
            set
            {
                if (anyTilesetsAcquiredYet != value)
                {
                    anyTilesetsAcquiredYet = value;
                    AnyTileSetsAcquiredYetChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler AnyTileSetsAcquiredYetChanged;

        public bool TilesetSelected
        {
            get { return tilesetSelected; }
            set
            {
                if (tilesetSelected != value)
                {
                    tilesetSelected = value;
                    TilesetSelectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler TilesetSelectedChanged;

        public bool JobRunning
        {
            get { return jobRunning; }
            set
            {
                if (jobRunning != value)
                {
                    jobRunning = value;
                    JobRunningChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler JobRunningChanged;

        /// <summary>
        /// The value is stored in the controller, not a field, and ApplyChangesModeChanged is
        /// raised on every set, even when the value is unchanged.
        /// </summary>
        public ApplyChangesOption ApplyChangesMode
        {
            get { return tileSetPropertyController.ChangeMode; }
            set
            {
                tileSetPropertyController.ChangeMode = value;
                ApplyChangesModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ApplyChangesModeChanged;

        /// <summary>
        /// This is filled once in the constructor with every ApplyChangesOption value in
        /// declaration order: Single, All, Following, Previous.
        /// </summary>
        public ObservableCollection<ApplyChangesOption> EditOptions { get; }


        #region Constructor

        public TileSetArrayService(ISelectionService selectionService, ILayersManagerService layersManagerService,
            IApplicationService applicationService, IAcquisitionJobDirector jobDirector,
            IAcquisitionRequestService acquisitionRequestService,
            ITileLayerCollectionSyncService tileLayerCollectionSyncService, IArrayTomoLayerHelper arrayTomoHelper,
            IDialogService dialogService, IATLoggingService loggingService,
            IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService,
            ITileSetArraySelectionService tileSetArraySelectionService,
            bool runningOnOnlineTool)
        {
            this.runningOnOnlineTool = runningOnOnlineTool;

            this.selectionService = selectionService;
            this.layersManagerService = layersManagerService;
            this.applicationService = applicationService;
            this.jobDirector = jobDirector;
            this.acquisitionRequestService = acquisitionRequestService;
            this.tileLayerCollectionSyncService = tileLayerCollectionSyncService;
            this.loggingService = loggingService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            this.tileSetArraySelectionService = tileSetArraySelectionService;

            applicationService.CurrentProjectChanged += ApplicationServiceOnCurrentProjectChanged;

            jobDirector.StateChanged += JobDirectorStateChanged;

            EditOptions = new ObservableCollection<ApplyChangesOption>();
            foreach (ApplyChangesOption value in Enum.GetValues(typeof(ApplyChangesOption)))
            {
                EditOptions.Add(value);
            }

            tileSetPropertyController = new TileLayerCollectionController(arrayTomoHelper, dialogService, loggingService);
            // The starting mode is All, and UpdateTileLayersController keeps whatever mode is
            // current each time the controlled layers change.
            tileSetPropertyController.ChangeMode = ApplyChangesOption.All;

            // The selection handler is attached last because it uses the controller created just
            // above.
            selectionService.CurrentLayerChanged += SelectedLayerChanged;
        }

        #endregion

        #region Public methods

        public void QueueCurrentTileSetArray()
        {
            ChangeTileSetArrayQueuedState(true);
        }

        public void DeQueueCurrentTileSetArray()
        {
            ChangeTileSetArrayQueuedState(false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only direct ITileLayer children of the group are synchronized. The group is added with
        /// Dictionary.Add, so registering the same group twice without a project change in between
        /// throws ArgumentException.
        /// </summary>
        public void RegisterTileSetArrayForSynchronization(ILayerGroup tileSetArrayGroup)
        {
            if (!runningOnOnlineTool)
            {
                return;
            }

            var tileSets = new List<ITileLayer>();
            foreach (var layer in tileSetArrayGroup.Layers.ToList())
            {
                if (layer is ITileLayer tileLayer)
                {
                    tileSets.Add(tileLayer);
                }
            }

            var syncId = tileLayerCollectionSyncService.SyncLayers(tileSets);
            tileSetArraySyncDictionary.Add(tileSetArrayGroup, syncId);
        }

        public void RegisterTileSetForSynchronization(ITileLayer tileLayer)
        {
            if (!runningOnOnlineTool)
            {
                return;
            }

            // The parent group is the lookup key. A known array receives this tileset in its
            // existing sync collection; an unknown array is registered whole, which includes the
            // tileset if it is a direct child.
            var parentGroup = layersManagerService.FindParent(tileLayer.Guid);

            if (tileSetArraySyncDictionary.ContainsKey(parentGroup))
            {
                tileLayerCollectionSyncService.AddLayerToSyncCollection(tileSetArraySyncDictionary[parentGroup],
                    tileLayer);
            }
            else
            {
                RegisterTileSetArrayForSynchronization(parentGroup);
            }
        }

        private void ChangeTileSetArrayQueuedState(bool queue)
        {
            // Queuing acts only on the current selection; when no tileset array is selected, the
            // request is logged and nothing is sent.
            if (tileSetArraySelectionService.IsTileSetArrayCurrentlySelected)
            {
                // If CurrentLayer is not an ILayerGroup, an info line is logged and nothing is
                // queued.
                var tileSetArrayGroup = selectionService.CurrentLayer as ILayerGroup;
                if (tileSetArrayGroup == null)
                {
                    loggingService.Info("tile set array not selected");
                    return;
                }

                // The guid of every child layer is sent, not just tile layers, unlike the
                // synchronization and controller paths.
                var tileSetGuids = new List<Guid>();
                foreach (var layer in tileSetArrayGroup.Layers.ToList())
                {
                    tileSetGuids.Add(layer.Guid);
                }

                if (queue)
                {
                    acquisitionRequestService.RequestQueue(tileSetGuids);
                }
                else
                {
                    acquisitionRequestService.RequestDequeue(tileSetGuids);
                }
            }
            else
            {
                // The message ends with "to queue." or "to de-queue." depending on the direction.
                loggingService.Info("No tile set array selected to " + (queue ? string.Empty : "de-") + "queue.");
            }
        }

        #endregion

        #region Event Handlers

        private void ApplicationServiceOnCurrentProjectChanged(object sender, EventArgs eventArgs)
        {
            tileSetArraySyncDictionary.Clear();
            // All sync registrations are dropped, so the arrays of the new project must be
            // registered again.
            projectLoaded = applicationService.CurrentProject != null;
        }

        private void JobDirectorStateChanged(object sender, EventArgs eventArgs)
        {
            // Any director state other than Idle counts as a running job.
            JobRunning = jobDirector.State != JobState.Idle;
        }

        private void SelectedLayerChanged(object sender, EventArgs eventArgs)
        {
            var selectedLayer = selectionService.CurrentLayer;
            var selectedLayerType = arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(selectedLayer);
            // Only tilesets and tileset array groups update the controller. Any other selection
            // clears TilesetSelected and leaves the controller and AnyTilesetsAcquiredYet
            // unchanged.
            if (selectedLayerType == ArrayTomoLayerType.Tileset ||
                selectedLayerType == ArrayTomoLayerType.TilesetArrayGroup)
            {
                ILayerGroup tilesetArrayGroup;
                if (selectedLayerType == ArrayTomoLayerType.Tileset)
                {
                    TilesetSelected = true;
                    // For a tileset, the controller receives the layers of its parent array, and
                    // AnyTilesetsAcquiredYet keeps its last value.
                    tilesetArrayGroup = layersManagerService.FindParent(selectedLayer.Guid);
                }
                else
                {
                    TilesetSelected = false;
                    tilesetArrayGroup = selectedLayer as ILayerGroup;

                    // determine whether any tilesets have been acquired yet
                    AnyTilesetsAcquiredYet = false;
                    // The flag is reset before the scan so it reflects this array alone, and the
                    // scan stops at the first tile layer that has acquired tiles.
                    foreach (var tileSetLayer in tilesetArrayGroup.Layers)
                    {
                        if (tileSetLayer is ITileLayer tileLayer && tileLayer.HasAcquiredTiles)
                        {
                            AnyTilesetsAcquiredYet = true;
                            break;
                        }
                    }
                }

                UpdateTileLayersController(tilesetArrayGroup);
            }
            else
            {
                TilesetSelected = false;
            }
        }

        private void UpdateTileLayersController(ILayerGroup tilesetArrayGroup)
        {
            var tileSetLayers = tilesetArrayGroup.Layers.ToList();

            var tileLayers = new List<ITileLayer>();
            foreach (var layer in tileSetLayers)
            {
                if (layer is ITileLayer)
                {
                    tileLayers.Add(layer as ITileLayer);
                }
            }

            // The mode is saved before UpdateLayersToControl and written back afterwards, so the
            // chosen mode survives whatever the update does to it. Writing it back also raises
            // ApplyChangesModeChanged each time.
            var tempChangeMode = ApplyChangesMode;
            tileSetPropertyController.UpdateLayersToControl(tileLayers);
            ApplyChangesMode = tempChangeMode;
        }

        #endregion

        public void Dispose()
        {
            // These detach the three handlers attached in the constructor, and the controller is
            // disposed last.
            applicationService.CurrentProjectChanged -= ApplicationServiceOnCurrentProjectChanged;
            jobDirector.StateChanged -= JobDirectorStateChanged;
            selectionService.CurrentLayerChanged -= SelectedLayerChanged;
            tileSetPropertyController?.Dispose();
        }
    }

}
