/*
 * Exposes a Stitch All command and its visibility for a tile set array selected in the layer tree.
 * Visibility needs a non-offline viewer, an activated MapsPlus license and a selected tile set
 * array. The command's can-execute check needs a selected layer group whose layers are all tile
 * layers with non-negative overlaps, at least one of them ready for stitching, and it sets ToolTip
 * to explain a failed check. Executing opens a StitchAllSettingsDialogViewModel in a custom
 * content dialog, which does the actual queuing. Command state and visibility are refreshed
 * whenever the selection service reports a tile set array selection.
 */
using System.Linq;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public class StitchAllViewModel : ViewModelBase
    {
        private readonly IDialogService dialogService;
        private readonly ILicenseService licenseService;
        private readonly ISelectionService selectionService;
        private readonly IStitchingService stitchingService;
        private readonly IApplicationService applicationService;
        private readonly ITileSetArraySelectionService tileSetArraySelectionService;
        private readonly IATLoggingService loggingService;

        private string tooltip;

        /// <summary>
        /// Recomputed on every read, but the view learns of a new value only when the
        /// TileSetArraySelected handler below raises the notification.
        /// </summary>
        public bool StitchAllVisible =>
            !applicationService.IsOfflineViewer && licenseService.GetLicense(LicenseOptionName.MapsPlus).IsActivated &&
            tileSetArraySelectionService.IsTileSetArrayCurrentlySelected;

        public IMapsCommand StitchAllCommand { get; }

        public string ToolTip
        {
            get => tooltip;
            // Raises a change notification on every assignment, even with the same value, and
            // IsStitchAllEnabled assigns it on every evaluation.
            set
            {
                tooltip = value;
                OnPropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// Resolves each dependency from ATServices and forwards them to the main constructor in
        /// the same order.
        /// </summary>
        public StitchAllViewModel()
            : this(ATServices.GetService<IDialogService>(),
                ATServices.GetService<ILicenseService>(),
                ATServices.GetService<ISelectionService>(),
                ATServices.GetService<IStitchingService>(),
                ATServices.GetService<IApplicationService>(),
                ATServices.GetService<ITileSetArraySelectionService>(),
                ATServices.GetService<IATLoggingService>())
        {
        }

        public StitchAllViewModel(IDialogService dialogService,
            ILicenseService licenseService,
            ISelectionService selectionService,
            IStitchingService stitchingService,
            IApplicationService applicationService,
            ITileSetArraySelectionService tileSetArraySelectionService,
            IATLoggingService loggingService)
        {
            this.dialogService = dialogService;
            this.licenseService = licenseService;
            this.selectionService = selectionService;
            this.stitchingService = stitchingService;
            this.applicationService = applicationService;
            this.tileSetArraySelectionService = tileSetArraySelectionService;
            this.loggingService = loggingService;

            // IsStitchAllEnabled is the can-execute predicate, so its ToolTip side effects happen
            // whenever the command state is queried.
            StitchAllCommand = new MapsCommand(_ => StitchAll(), IsStitchAllEnabled, "StitchAllCommand", false);

            // This handler is never detached, so the selection service keeps this view model
            // reachable for as long as the service lives.
            tileSetArraySelectionService.TileSetArraySelected += (sender, args) =>
            {
                StitchAllCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(StitchAllVisible));
            };
        }

        private void StitchAll()
        {
            try
            {
                // A selection that is not a layer group returns silently without opening a dialog.
                if (!(selectionService.CurrentLayer is ILayerGroup selectedLayerGroup))
                {
                    return;
                }

                // A fresh dialog view model is built per run, so its target directory starts again
                // from the project location each time.
                StitchAllSettingsDialogViewModel parameterVM = new StitchAllSettingsDialogViewModel(applicationService, selectionService,
                    stitchingService, dialogService, loggingService);

                dialogService.ShowCustomContentDialog("Stitch All options...", parameterVM, true);
            }
            catch (System.Exception ex)
            {
                string message = "Error occurred trying to stitch tile set array.";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }

        private bool IsStitchAllEnabled()
        {
            // Cleared first, so a message from an earlier failed check does not linger once the
            // command becomes enabled or when no group is selected.
            ToolTip = null;

            if (selectionService.CurrentLayer is ILayerGroup selectedLayerGroup)
            {
                // need at least one tile set layer available for stitching
                bool layersAvailableForStitching =
                    selectedLayerGroup.Layers.FirstOrDefault(l =>
                    {
                        // FirstOrDefault compared with null acts as an existence test and stops at
                        // the first tile layer the stitching service reports as ready.
                        return l is ITileLayer tl && stitchingService.IsReadyForStitching(tl);
                    }) != null;

                if (!layersAvailableForStitching)
                {
                    ToolTip = "At least one tile set must be acquired";
                    return false;
                }

                // overlap must not be negative
                return TileSetArrayValidForStitching(selectedLayerGroup);
            }

            // With no layer group selected, the command is disabled and ToolTip stays null.
            return false;
        }

        /// <summary>
        /// Stops at the first failing layer: a non-tile layer returns false without a tooltip, and
        /// a negative overlap returns false with the tooltip. Example: HorizontalOverlap 0 and
        /// VerticalOverlap -5 fail, while both at 0 pass.
        /// </summary>
        private bool TileSetArrayValidForStitching(ILayerGroup selectedLayerGroup)
        {
            // validate overlap percentages of each layer
            foreach (ILayer layer in selectedLayerGroup.Layers)
            {
                if (layer is ITileLayer tileLayer)
                {
                    if (tileLayer.HorizontalOverlap < 0 || tileLayer.VerticalOverlap < 0)
                    {
                        ToolTip = "Vertical or horizontal overlap must be greater than 0%";
                        return false;
                    }
                }
                else
                {
                    // any layer that is not a tile layer makes the array invalid
                    return false;
                }
            }

            // Reached only when every layer is a tile layer with both overlaps at least zero.
            return true;
        }
    }
}
