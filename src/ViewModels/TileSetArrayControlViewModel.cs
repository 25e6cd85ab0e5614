/*
 * Serves as the control panel view model for tile set arrays. It builds the section hopper, slider
 * and stitch-during-acquisition child view models from the injected services and exposes copy,
 * reset, queue and dequeue commands. Most state lives in the tile set array and selection
 * services. This view model reads through to them and turns their change events into
 * PropertyChanged for JobRunning, ApplyChangesMode and TileArrayGroupSelected. Reset asks for
 * confirmation, then under a waiting dialog resets each tile layer of the selected tile set array
 * group, disables its auto stitching and finally notifies the stitch settings. Each command
 * catches its own exceptions and shows them in an error dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Models;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using SystemInterface.Diagnostics;
using SystemInterface.IO;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public sealed class TileSetArrayControlViewModel : ViewModelBase
    {
        private readonly IDialogService dialogService;
        private readonly ISelectionService selectionService;
        private readonly ITileSetArrayService tileSetArrayService;
        private readonly ITileSetArrayCreationService tileSetArrayCreationService;
        private readonly IATLoggingService loggingService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        private readonly ITileSetArraySelectionService tileSetArraySelectionService;

        public SectionHopperViewModel SectionHopperViewModel { get; }

        /// <summary>
        /// Read through to the service; the view is told of changes only by the JobRunningChanged
        /// handler in HookupService.
        /// </summary>
        public bool JobRunning => tileSetArrayService.JobRunning;

        /// <summary>
        /// true if TilesetArray or Tile set is selected in the tree
        /// </summary>
        public bool TileArrayGroupSelected => tileSetArraySelectionService.IsTileSetArrayCurrentlySelected || tileSetArrayService.TilesetSelected;

        /// <summary>
        /// The setter writes to the service without notifying; the UI refresh comes from the
        /// ApplyChangesModeChanged handler.
        /// </summary>
        public ApplyChangesOption ApplyChangesMode
        {
            get => tileSetArrayService.ApplyChangesMode;
            set => tileSetArrayService.ApplyChangesMode = value;
        }

        /// <summary>
        /// Returns the service's collection, so changes the service makes to it reach the bound
        /// list directly.
        /// </summary>
        public ObservableCollection<ApplyChangesOption> EditOptions => tileSetArrayService.EditOptions;

        public TileSetArraySliderViewModel TileSetArraySliderVM { get; }

        public StitchDuringAcquisitionSettingsViewModel ParallelStitchAllSettingsVM { get; }

        public IMapsAsyncCommand CopyTilesetArrayCommand { get; }
        public IMapsAsyncCommand ResetContainedTilesetsCommand { get; }
        public ICommand QueueTileSetArrayCommand { get; }
        public ICommand DeQueueTileSetArrayCommand { get; }

        /// <summary>
        /// Most parameters are used only to build the child view models; just seven services are
        /// kept in fields.
        /// </summary>
        public TileSetArrayControlViewModel(IDialogService dialogService, IDialogFactoryService dialogFactoryService,
            ISelectionService selectionService, IArrayTomoLayerHelper arrayTomoLayerHelper,
            ITileSetArrayService tileSetArrayService,
            ITileSetArrayCreationService tileSetArrayCreationService,
            IApplicationService applicationService,
            IArrayTomoDataService arrayTomoDataService,
            IProcessingJobDirector processingJobDirector,
            IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService,
            ITileSetArraySelectionService tileSetArraySelectionService,
            IProcess processWrap, IPath pathWrap, IDirectory directoryWrap,
            IAcquisitionJobDirector acquisitionJobDirector,
            ILayersManagerService layersManagerService,
            IArrayTomoLayerCreationService arrayTomoLayerCreationService,
            ILayerDeletionHelper layerDeletionHelper,
            IATLoggingService loggingService)
        {
            this.dialogService = dialogService;
            this.selectionService = selectionService;
            this.tileSetArrayService = tileSetArrayService;
            this.tileSetArrayCreationService = tileSetArrayCreationService;
            this.loggingService = loggingService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            this.tileSetArraySelectionService = tileSetArraySelectionService;

            CopyTilesetArrayCommand = new MapsAsyncCommand(_ => CopyTilesetArray(), "CopyTilesetArrayCommand", false);
            ResetContainedTilesetsCommand = new MapsAsyncCommand(_ => ResetContainedTilesets(), "ResetContainedTilesetsCommand", false);
            QueueTileSetArrayCommand = new MapsCommand(_ => QueueTileSetArray(), "QueueTileSetArrayCommand", false);
            DeQueueTileSetArrayCommand = new MapsCommand(_ => DeQueueTileSetArray(), "DeQueueTileSetArrayCommand", false);

            SectionHopperViewModel = new SectionHopperViewModel(selectionService, layersManagerService, dialogService, arrayTomoLayerHelper, loggingService, arrayTomoLayerTypeIdentifierService);

            TileSetArraySliderVM = new TileSetArraySliderViewModel(dialogService, dialogFactoryService, selectionService,
                layersManagerService, acquisitionJobDirector, arrayTomoLayerHelper, arrayTomoDataService,
                arrayTomoLayerCreationService, tileSetArrayService, layerDeletionHelper, loggingService, arrayTomoLayerTypeIdentifierService);
            // The settings model is created here and handed only to ParallelStitchAllSettingsVM,
            // so this view model reaches it only through NotifyLayerGroupReset.
            StitchDuringAcquisitionSettings settings =
                new StitchDuringAcquisitionSettings(dialogService, applicationService, arrayTomoDataService, selectionService, processingJobDirector,
                    processWrap, pathWrap, directoryWrap, acquisitionJobDirector, arrayTomoLayerTypeIdentifierService);
            ParallelStitchAllSettingsVM = new StitchDuringAcquisitionSettingsViewModel(settings, dialogService, loggingService);

            // Subscriptions are wired last, after the child view models exist.
            HookupService();
        }

        private void ResetContainedTilesets()
        {
            try
            {
                // Only Ok proceeds; any other result leaves the tile set array untouched.
                if (dialogService.ShowMessage("Reset Acquisition", "Confirm acquisition reset.  All tile images will be deleted.",
                            MessageDialog.ButtonPreset.OkCancel, MessageDialog.DialogIcon.Question) == MessageDialog.Result.Ok)
                {
                    // The waiting dialog and the performance log scope are disposed when their
                    // blocks end, including when an exception leaves them.
                    using (IProgressDialogViewModel<IProgressContentViewModel> progress = dialogService.ShowWaitingDialog("Resetting tile set array. Please wait...", "Resetting Tile Set Array"))
                    {
                        using (loggingService.LogPerformance("Resetting tile set array"))
                        {
                            // Both checks are needed: a layer group that is not identified as a
                            // tile set array group is left alone, though the waiting dialog has
                            // already been opened.
                            if (selectionService.CurrentLayer is ILayerGroup tileSetArrayLayerGroup &&
                                arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(tileSetArrayLayerGroup) == ArrayTomoLayerType.TilesetArrayGroup)
                            {
                                // A snapshot keeps the loop and the progress denominator on a
                                // fixed list even if resetting alters the group's layer
                                // collection.
                                var tileSetArrayLayerCollectionSnapshot = tileSetArrayLayerGroup.Layers.ToList();
                                int progressStepCounter = 0;
                                foreach (ILayer layer in tileSetArrayLayerCollectionSnapshot)
                                {
                                    if (layer is ITileLayer tileSetArrayLayer)
                                    {
                                        tileSetArrayLayer.Reset();
                                        tileSetArrayLayer.DisableAutoStitching = true; // the layer is reset after reaching this point so we disable auto stitch
                                        progressStepCounter++;

                                        // The denominator counts all layers, not just tile layers.
                                        // Example: 4 layers of which 3 are tile layers report 25,
                                        // 50 and 75.
                                        progress.Content.UpdateProgress(100.0 * progressStepCounter / tileSetArrayLayerCollectionSnapshot.Count);
                                    }
                                }

                                // Called once, after every tile layer has been reset, and only for
                                // a tile set array group.
                                ParallelStitchAllSettingsVM.NotifyLayerGroupReset();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reset failures are both logged and shown, while the copy, queue and dequeue
                // failures below are shown without logging.
                var message = "Error occurred trying to begin reset of tile set array.";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }

        private void CopyTilesetArray()
        {
            try
            {
                tileSetArrayCreationService.CopySelectedTileSetArray();
            }
            catch (Exception ex)
            {
                dialogService.ShowUnexpectedError("Error occurred trying to copy a tile set array.", ex, true);
            }
        }

        private void QueueTileSetArray()
        {
            try
            {
                // Which array is queued is decided by the service's notion of the current tile set
                // array, not by this view model.
                tileSetArrayService.QueueCurrentTileSetArray();
            }
            catch (Exception ex)
            {
                dialogService.ShowUnexpectedError("Error trying to queue up tile set array for acquistiion", ex, true);
            }
        }

        private void DeQueueTileSetArray()
        {
            try
            {
                tileSetArrayService.DeQueueCurrentTileSetArray();
            }
            catch (Exception ex)
            {
                dialogService.ShowUnexpectedError("Error trying to de-queue up tile set array for acquistiion", ex, true);
            }
        }

        /// <summary>
        /// TileArrayGroupSelected depends on two sources, so both the selection event and
        /// TilesetSelectedChanged re-announce it. None of these handlers is ever detached.
        /// </summary>
        private void HookupService()
        {
            tileSetArrayService.ApplyChangesModeChanged += (sender, args) => OnPropertyChanged("ApplyChangesMode");
            tileSetArrayService.JobRunningChanged += (sender, args) => OnPropertyChanged("JobRunning");
            tileSetArraySelectionService.TileSetArraySelected += (sender, args) => OnPropertyChanged("TileArrayGroupSelected");
            tileSetArrayService.TilesetSelectedChanged += (sender, args) => OnPropertyChanged("TileArrayGroupSelected");
        }
    }
}
