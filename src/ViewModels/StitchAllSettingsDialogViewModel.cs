/*
 * Backs a dialog that lets the user choose a target directory and then queues stitch-and-adjust
 * jobs for the acquired tile layers of the currently selected layer group. The directory starts at
 * the current project's file system location, can be replaced through a directory prompt, and is
 * read when the run command fires. Run, cancel and the closing flow share one IsClosing flag:
 * Close raises Closing once, and SetClosed must be called before a later Close can raise it again.
 * Errors from the prompt or from starting the jobs are logged and shown, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public class StitchAllSettingsDialogViewModel : ViewModelBase, IClosing
    {
        private readonly ISelectionService selectionService;
        private readonly IStitchingService stitchingService;
        private readonly IDialogService dialogService;
        private readonly IATLoggingService loggingService;

        /// <summary>
        /// Holds the output root for the stitched results; the property below raises a change
        /// notification only when the value actually differs.
        /// </summary>
        private string targetDirectory;
        private bool isClosing;

        public ICommand SelectDirectoryCommand { get; }
        public ICommand RunCommand { get; }
        public ICommand CancelCommand { get; }

        public string TargetDirectory
        {
            get => targetDirectory;
            set
            {
                if (targetDirectory != value)
                {
                    targetDirectory = value;
                    OnPropertyChanged("TargetDirectory");
                }
            }
        }

        public StitchAllSettingsDialogViewModel(IApplicationService applicationService,
            ISelectionService selectionService,
            IStitchingService stitchingService,
            IDialogService dialogService,
            IATLoggingService loggingService)
        {
            this.dialogService = dialogService;
            this.selectionService = selectionService;
            this.stitchingService = stitchingService;
            this.loggingService = loggingService;

            // Seeds the directory with the project location so Run works without ever opening the
            // prompt; the application service is read only here and not kept.
            targetDirectory = applicationService.CurrentProject.FileSystemLocation;

            SelectDirectoryCommand = new MapsCommand(_ => SelectDirectory(), "SelectDirectoryCommand", false);
            RunCommand = new MapsCommand(_ => StitchAll(), "RunCommand", false);
            CancelCommand = new MapsCommand(_ => Close(), "CancelCommand", false);
        }

        private void SelectDirectory()
        {
            try
            {
                // The current TargetDirectory is handed to the prompt as its starting point, with
                // the Desktop as the special folder.
                DirectoryPromptResults selectionResult = dialogService.PromptForDirectory(TargetDirectory,
                    "Select target directory...", true, Environment.SpecialFolder.Desktop);

                // Any result other than Ok leaves TargetDirectory unchanged.
                if (selectionResult.Result == MessageDialog.Result.Ok)
                {
                    TargetDirectory = selectionResult.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                string message = "Error occurred trying to select a directory for stitch results.";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }

        private void StitchAll()
        {
            try
            {
                // Closing is requested before any directory work, so if the later steps throw, the
                // error dialog appears after Closing has already been raised.
                Close();

                // When the selection is not a layer group, nothing is queued, but the dialog has
                // still been asked to close.
                if (selectionService.CurrentLayer is ILayerGroup selectedLayerGroup)
                {
                    // Example: TargetDirectory "D:\Proj" and a group named "Array 1" give
                    // "D:\Proj\Array 1 - Stitched".
                    string parentDirectory = Path.Combine(TargetDirectory, $"{selectedLayerGroup.DisplayName} - Stitched");
                    // An existing folder is reused, so running again for the same group writes
                    // into the same folder.
                    if (!Directory.Exists(parentDirectory))
                    {
                        Directory.CreateDirectory(parentDirectory);
                    }

                    List<ITileLayer> selectedTileLayers = new List<ITileLayer>();
                    foreach (ILayer layer in selectedLayerGroup.Layers)
                    {
                        // Non-tile layers and tile layers without acquired tiles are skipped, so
                        // the list passed on can be empty.
                        if (layer is ITileLayer l && l.HasAcquiredTiles)
                        {
                            selectedTileLayers.Add(l);
                        }
                    }

                    stitchingService.QueueStitchAndAdjustAllJobs(selectedTileLayers, parentDirectory);
                }
            }
            catch (Exception ex)
            {
                string message = "Error occurred trying to start stitch tile set array.";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }

        public bool IsClosing
        {
            get => isClosing;
            private set
            {
                if (isClosing != value)
                {
                    isClosing = value;
                    OnPropertyChanged("IsClosing");
                }
            }
        }

        public event EventHandler Closing;

        /// <summary>
        /// The IsClosing check makes repeated Close calls (Run, then Cancel) raise Closing only
        /// once until SetClosed resets the flag.
        /// </summary>
        private void Close()
        {
            if (!IsClosing)
            {
                IsClosing = true;
                Closing?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Re-arms Close; without this call, IsClosing stays true and Closing is never raised
        /// again.
        /// </summary>
        public void SetClosed()
        {
            IsClosing = false;
        }
    }
}
