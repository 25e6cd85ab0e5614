/*
 * Wraps a StitchDuringAcquisitionSettings model for binding: the properties read through to the
 * model, with the checkbox the only writable one, and the three commands forward to the model's
 * operations. Each change event from the model becomes PropertyChanged for the matching bound
 * properties. The combined StitchDuringRunAndStitchDuringAcquisitionSettingsEnabled is also
 * re-announced whenever either of its inputs changes. Failures in the forwarded operations are
 * logged and shown with the exception text appended, and the view model keeps no state of its own
 * beyond the model reference.
 */
using System;
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Models;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public class StitchDuringAcquisitionSettingsViewModel : ViewModelBase
    {
        private readonly IDialogService dialogService;
        private readonly IATLoggingService loggingService;
        /// <summary>
        /// All state lives in this model and nothing is cached here, so every getter reflects the
        /// model at the moment it is read.
        /// </summary>
        private readonly StitchDuringAcquisitionSettings settings;

        public bool StitchDuringAcquisitionChecked
        {
            get => settings.StitchDuringAcquisitionChecked;
            // Writes straight to the model and raises no notification itself; the UI update
            // arrives only through StitchDuringAcquisitionCheckedChanged if the model raises it.
            set => settings.StitchDuringAcquisitionChecked = value;
        }

        public string TargetDirectory => settings.TargetDirectory;

        public bool FinalizeStitchedResultsEnabled => settings.FinalizeStitchedResultsEnabled;

        public bool StitchDuringAcquisitionSettingsEnabled => settings.StitchDuringAcquisitionSettingsEnabled;

        /// <summary>
        /// Gets a value indicating whether stitch during acquisition is checked and its settings are enabled.
        /// </summary>
        /// <remarks>
        /// This property is a convenience to simplify the xaml bindings.
        /// </remarks>
        public bool StitchDuringRunAndStitchDuringAcquisitionSettingsEnabled => StitchDuringAcquisitionChecked && StitchDuringAcquisitionSettingsEnabled;

        public bool StitchedResultsAvailable => settings.StitchedResultsAvailable;

        public ICommand SelectDirectoryCommand { get; }
        public ICommand FinalizeStitchedResultsCommand { get; }
        public ICommand OpenStitchedResultsDirectoryCommand { get; }

        public StitchDuringAcquisitionSettingsViewModel(StitchDuringAcquisitionSettings settings, IDialogService dialogService, IATLoggingService loggingService)
        {
            // The command lambdas read the fields only when executed, so creating the commands
            // before the fields are assigned has no effect on them.
            SelectDirectoryCommand = new MapsCommand(_ => SelectDirectory(), "SelectDirectoryCommand", false);
            FinalizeStitchedResultsCommand = new MapsCommand(_ => FinalizeStitchedResults(), "FinalizeStitchedResultsCommand", false);
            OpenStitchedResultsDirectoryCommand = new MapsCommand(_ => OpenStitchedResultsDirectory(), "OpenStitchedResultsDirectoryCommand", false);

            this.dialogService = dialogService;
            this.settings = settings;
            this.loggingService = loggingService;

            // These subscriptions are never removed, so the model keeps this view model reachable
            // for as long as the model lives.
            this.settings.TargetDirectoryChanged += Settings_TargetDirectoryChanged;
            this.settings.FinalizeStitchedResultsEnabledChanged += Settings_FinalizeStitchedResultsEnabledChanged;
            this.settings.StitchDuringAcquisitionSettingsEnabledChanged += Settings_StitchDuringAcquisitionSettingsEnabledChanged;
            this.settings.StitchDuringAcquisitionCheckedChanged += Settings_StitchDuringAcquisitionCheckedChanged;
            this.settings.TileSetArrayLayerGroupChanged += Settings_TileSetArrayLayerGroupChanged;
            this.settings.StitchedResultsAvailableChanged += Settings_StitchedResultsAvailableChanged;
        }

        private void Settings_StitchedResultsAvailableChanged(object sender, EventArgs e)
        {
            // Begin UI binding update
            OnPropertyChanged("StitchedResultsAvailable");
        }

        /// <summary>
        /// A layer group change re-announces only the checkbox and the target directory; the
        /// enabled flags and StitchedResultsAvailable refresh only through their own events.
        /// </summary>
        private void Settings_TileSetArrayLayerGroupChanged(object sender, EventArgs e)
        {
            // Begin UI binding update
            OnPropertyChanged("StitchDuringAcquisitionChecked");
            OnPropertyChanged("TargetDirectory");
        }

        private void Settings_StitchDuringAcquisitionCheckedChanged(object sender, EventArgs e)
        {
            // Begin UI binding update
            OnPropertyChanged("StitchDuringAcquisitionChecked");
            // The combined property reads the checkbox, so it has to be re-announced together with
            // it or the bindings would keep a stale value.
            OnPropertyChanged("StitchDuringRunAndStitchDuringAcquisitionSettingsEnabled");
        }

        private void Settings_StitchDuringAcquisitionSettingsEnabledChanged(object sender, EventArgs e)
        {
            // Begin UI binding update
            OnPropertyChanged("StitchDuringAcquisitionSettingsEnabled");
            // The combined property also reads this flag, so both names are announced.
            OnPropertyChanged("StitchDuringRunAndStitchDuringAcquisitionSettingsEnabled");
        }

        private void Settings_FinalizeStitchedResultsEnabledChanged(object sender, EventArgs e)
        {
            // Begin UI binding update
            OnPropertyChanged("FinalizeStitchedResultsEnabled");
        }

        private void Settings_TargetDirectoryChanged(object sender, EventArgs e)
        {
            // Begin UI binding update
            OnPropertyChanged("TargetDirectory");
        }

        /// <summary>
        /// Lets an owner that has reset the layer group tell the model, which may then raise the
        /// events handled above.
        /// </summary>
        public void NotifyLayerGroupReset()
        {
            settings.NotifyLayerGroupReset();
        }

        private void OpenStitchedResultsDirectory()
        {
            try
            {
                settings.OpenStitchedResultsDirectory();
            }
            catch (Exception ex)
            {
                // The exception text is appended after a line break for the dialog, and the full
                // exception is also passed to the log and the error dialog.
                var message = $"Error occurred trying to open stitched results directory: \n{ex.Message}";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }

        private void FinalizeStitchedResults()
        {
            try
            {
                // Forwards to the model; any exception it throws is logged and shown instead of
                // propagating to the command.
                settings.FinalizeStitchedResults();
            }
            catch (Exception ex)
            {
                var message = $"Error occurred trying to adjust stitched results: \n{ex.Message}";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }

        private void SelectDirectory()
        {
            try
            {
                // The directory choice is handled inside the model; the view model only receives
                // TargetDirectoryChanged afterwards.
                settings.SelectDirectory();
            }
            catch (Exception ex)
            {
                var message = $"Error occurred trying to select a directory for stitch results: \n{ex.Message}";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }
    }
}
