/*
 * Backs the stitch-during-acquisition controls for the tile-set-array layer group most recently
 * selected. The checkbox state and target directory are kept in that group's parameters from
 * IArrayTomoDataService, while the enabled and availability flags are local fields that
 * UpdateState and CheckIfStitchedResultsAvailable recompute when acquisition state changes, an
 * acquisition or processing job completes, or the selection moves to another tile-set-array group.
 * Each setter raises its matching Changed event, the two group-backed ones only when a group is
 * held. Users pick a folder with SelectDirectory, queue a final stitch with
 * FinalizeStitchedResults, and open the per-group results folder with
 * OpenStitchedResultsDirectory.
 */
using System;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Jobs;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Models
{
    using Maps.Common.PerseusBase;
    using SystemInterface.Diagnostics;
    using SystemInterface.IO;

    public class StitchDuringAcquisitionSettings
    {
        private readonly IArrayTomoDataService arrayTomoDataService;
        private readonly ISelectionService selectionService;
        private readonly IProcessingJobDirector processingJobDirector;
        private readonly IAcquisitionJobDirector acquisitionJobDirector;
        private readonly IProcess processWrap;
        private readonly IPath pathWrap;
        private readonly IDirectory directoryWrap;
        private readonly IDialogService dialogService;
        private readonly IApplicationService applicationService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        /// <summary>
        /// These three flags live only in this object and are recomputed from events, unlike the
        /// checkbox and directory, which are stored in the group's parameters.
        /// </summary>
        private bool finalizeStitchedResultsEnabled;
        private bool stitchDuringAcquisitionSettingsEnabled;
        private bool stitchedResultsAvailable;
        private ILayerGroup tileSetArrayLayerGroup;

        public event EventHandler StitchDuringAcquisitionCheckedChanged;

        /// <summary>
        /// Read and written through the held group's parameters from GetOrCreateParameters, so the
        /// choice is saved with the group; with no group it reads false.
        /// </summary>
        public bool StitchDuringAcquisitionChecked
        {
            get
            {
                if (this.TileSetArrayLayerGroup == null)
                {
                    return false;
                }

                return this.arrayTomoDataService.GetOrCreateParameters(this.TileSetArrayLayerGroup).StitchDuringAcquisition;
            }

            set
            {
                // With no group held the value is dropped and no event is raised.
                if (this.TileSetArrayLayerGroup != null)
                {
                    this.arrayTomoDataService.GetOrCreateParameters(this.TileSetArrayLayerGroup).StitchDuringAcquisition = value;
                    this.StitchDuringAcquisitionCheckedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler FinalizeStitchedResultsEnabledChanged;

        public bool FinalizeStitchedResultsEnabled
        {
            get
            {
                return this.finalizeStitchedResultsEnabled;
            }

            // This and the other local flags raise their Changed event on every set, even when the
            // value is unchanged.
            set
            {
                this.finalizeStitchedResultsEnabled = value;
                this.FinalizeStitchedResultsEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler StitchDuringAcquisitionSettingsEnabledChanged;

        public bool StitchDuringAcquisitionSettingsEnabled
        {
            get
            {
                return this.stitchDuringAcquisitionSettingsEnabled;
            }

            set
            {
                this.stitchDuringAcquisitionSettingsEnabled = value;
                this.StitchDuringAcquisitionSettingsEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TargetDirectoryChanged;

        public string TargetDirectory
        {
            get
            {
                // Returns an empty string with no group, but can return null when the group's
                // parameters hold no directory.
                if (this.TileSetArrayLayerGroup == null)
                {
                    return string.Empty;
                }

                return this.arrayTomoDataService.GetOrCreateParameters(this.TileSetArrayLayerGroup).StitchedResultsDirectory;
            }

            set
            {
                if (this.TileSetArrayLayerGroup != null)
                {
                    this.arrayTomoDataService.GetOrCreateParameters(this.TileSetArrayLayerGroup).StitchedResultsDirectory = value;
                    this.TargetDirectoryChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler StitchedResultsAvailableChanged;

        public bool StitchedResultsAvailable
        {
            get
            {
                return this.stitchedResultsAvailable;
            }

            set
            {
                this.stitchedResultsAvailable = value;
                this.StitchedResultsAvailableChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TileSetArrayLayerGroupChanged;

        /// <summary>
        /// Set from selection changes; the checkbox and directory properties follow whichever group
        /// is held here.
        /// </summary>
        public ILayerGroup TileSetArrayLayerGroup
        {
            get
            {
                return this.tileSetArrayLayerGroup;
            }

            set
            {
                this.tileSetArrayLayerGroup = value;
                this.TileSetArrayLayerGroupChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public StitchDuringAcquisitionSettings(
            IDialogService dialogService,
            IApplicationService applicationService,
            IArrayTomoDataService arrayTomoDataService,
            ISelectionService selectionService,
            IProcessingJobDirector processingJobDirector,
            IProcess processWrap,
            IPath pathWrap,
            IDirectory directoryWrap,
            IAcquisitionJobDirector acquisitionJobDirector,
            IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService)
        {
            this.dialogService = dialogService;
            this.applicationService = applicationService;
            this.arrayTomoDataService = arrayTomoDataService;
            this.selectionService = selectionService;
            this.processingJobDirector = processingJobDirector;
            this.acquisitionJobDirector = acquisitionJobDirector;
            this.processWrap = processWrap;
            this.pathWrap = pathWrap;
            this.directoryWrap = directoryWrap;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;

            // Acquisition state changes and completions recompute the enabled flags, processing
            // job completions recheck for results, and selection changes may switch the group.
            this.acquisitionJobDirector.JobCompleted += this.AcquisitionJobDirector_JobCompleted;
            this.processingJobDirector.JobCompleted += this.ProcessingJobDirector_JobCompleted;
            this.acquisitionJobDirector.StateChanged += this.AcquisitionJobDirector_StateChanged;
            this.selectionService.CurrentLayerChanged += this.SelectionService_CurrentLayerChanged;

            // Initial computation; with no group yet, the settings come out enabled and finalize
            // disabled.
            this.UpdateState();
        }

        public void SelectDirectory()
        {
            // A project is needed because its location is the dialog's starting folder and the
            // fallback target.
            if (this.applicationService.CurrentProject == null)
            {
                throw new InvalidOperationException("Unable to select directory because current project is not set");
            }

            var projectLocation = this.applicationService.CurrentProject.FileSystemLocation;
            var results = this.dialogService.PromptForDirectory(
                projectLocation,
                "Select target directory...",
                true,
                Environment.SpecialFolder.Desktop);

            // OK stores the chosen path, which raises TargetDirectoryChanged when a group is held.
            if (results.Result == MessageDialog.Result.OK)
            {
                this.TargetDirectory = results.SelectedPath;
                return;
            }

            // cancelled: a directory chosen before stays
            if (string.IsNullOrEmpty(this.TargetDirectory))
            {
                // Falls back to the project folder only when nothing was set before.
                this.TargetDirectory = projectLocation;
            }
        }

        public void FinalizeStitchedResults()
        {
            // Queues the job with the current directory and group; when any processing job
            // completes, ProcessingJobDirector_JobCompleted rechecks for results.
            var job = new StitchAllAdjustmentJob(this.TargetDirectory, this.TileSetArrayLayerGroup);
            this.processingJobDirector.QueueJob(job);
        }

        public void OpenStitchedResultsDirectory()
        {
            if (string.IsNullOrEmpty(this.TargetDirectory))
            {
                throw new InvalidOperationException(
                    "Cannot open stitched results directory because the directory path is empty.");
            }

            // The results folder is the target directory joined with the group's display name, for
            // example target Results and group Array1 give Results\Array1 on Windows.
            var stitchedResultsDirectory = this.pathWrap.Combine(this.TargetDirectory, this.TileSetArrayLayerGroup.DisplayName);

            if (!this.directoryWrap.Exists(stitchedResultsDirectory))
            {
                throw new InvalidOperationException(
                    "Cannot open stitched results directory because the sitched results path doesn't exist.");
            }

            // UseShellExecute opens the folder with the shell's default handler instead of running
            // it as a program.
            var startInfo = new SystemWrapper.Diagnostics.ProcessStartInfoWrap
                                                                           {
                                                                               FileName = stitchedResultsDirectory,
                                                                               UseShellExecute = true
                                                                           };
            this.processWrap.StartInfo = startInfo;
            this.processWrap.Start();
        }

        public void NotifyLayerGroupReset()
        {
            // Lets callers rerun the enabled-flag checks after the group's layers were reset.
            this.UpdateState();
        }

        private void ProcessingJobDirector_JobCompleted(object sender, JobEventArgs e)
        {
            // Runs for every completed processing job, not only stitch jobs.
            this.CheckIfStitchedResultsAvailable();
        }

        private void CheckIfStitchedResultsAvailable()
        {
            // The two early returns leave StitchedResultsAvailable at its previous value.
            if (string.IsNullOrEmpty(this.TargetDirectory))
            {
                return;
            }

            if (this.TileSetArrayLayerGroup == null || string.IsNullOrEmpty(this.TileSetArrayLayerGroup.DisplayName))
            {
                return;
            }

            var stitchedResultsDirectory = this.pathWrap.Combine(this.TargetDirectory, this.TileSetArrayLayerGroup.DisplayName);

            if (!this.directoryWrap.Exists(stitchedResultsDirectory))
            {
                this.StitchedResultsAvailable = false;
                return;
            }

            // Any file whose extension is exactly .tif counts; the comparison is case-sensitive,
            // so .TIF or .tiff do not match.
            this.StitchedResultsAvailable = this.AreThereAnyStitchedResults(stitchedResultsDirectory);
        }

        private bool AreThereAnyStitchedResults(string path)
        {
            return this.directoryWrap.GetFiles(path).Any(file => this.pathWrap.GetExtension(file) == ".tif");
        }

        private void AcquisitionJobDirector_StateChanged(object sender, EventArgs e)
        {
            this.UpdateState();
        }

        /// <summary>
        /// Completion and state changes both run the full UpdateState.
        /// </summary>
        private void AcquisitionJobDirector_JobCompleted(object sender, JobEventArgs e)
        {
            this.UpdateState();
        }

        private void CheckIfStitchDuringAcquisitionIsAvailable()
        {
            // Settings can be changed only while no tile set in the group is fully acquired; with
            // no group this yields true.
            this.StitchDuringAcquisitionSettingsEnabled = !this.AreAnyTileSetsInArrayAcquired();
        }

        private void CheckIfFinalizeStitchResultsIsAvailable()
        {
            // Finalize needs the checkbox set, the acquisition director in the Loaded state and at
            // least one fully acquired tile set.
            this.FinalizeStitchedResultsEnabled = this.StitchDuringAcquisitionChecked &&
                                             this.acquisitionJobDirector.State == JobState.Loaded &&
                                             this.AreAnyTileSetsInArrayAcquired();
        }

        /// <summary>
        /// Both checks only read state, and each writes one flag and raises its event.
        /// </summary>
        private void UpdateState()
        {
            this.CheckIfStitchDuringAcquisitionIsAvailable();
            this.CheckIfFinalizeStitchResultsIsAvailable();
        }

        private bool AreAnyTileSetsInArrayAcquired()
        {
            if (this.TileSetArrayLayerGroup == null)
            {
                return false;
            }

            // Looks only at direct children; layers that are not ITileLayer are skipped and an
            // empty group gives false.
            foreach (var layer in this.TileSetArrayLayerGroup.Layers)
            {
                var tileSetLayer = layer as ITileLayer;
                if (tileSetLayer != null)
                {
                    // One fully acquired tile set is enough; partly acquired ones do not count.
                    if (tileSetLayer.AllTilesAreAcquired)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            var layer = this.selectionService.CurrentLayer as ILayerGroup;
            // Selecting anything other than a tile-set-array group leaves the held group and all
            // flags as they were.
            if (layer != null && this.arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(layer) == ArrayTomoLayerType.TilesetArrayGroup)
            {
                this.TileSetArrayLayerGroup = layer;

                // Checks the stored value instead of TargetDirectory, then defaults it to the
                // project folder so the results check below has a path.
                if (string.IsNullOrEmpty(this.arrayTomoDataService.GetOrCreateParameters(this.TileSetArrayLayerGroup).StitchedResultsDirectory))
                {
                    this.TargetDirectory = this.applicationService.CurrentProject.FileSystemLocation;
                }

                this.CheckIfStitchedResultsAvailable();

                this.UpdateState();
            }
        }
    }
}
