/*
 * Builds section preview tile sets. A new preview is sized from the calculated region plus a
 * margin, placed in the section through the layer creation service, and then given the current
 * microscope settings. Its HFW is clamped to the tile set limits, and the user is warned if the
 * tile grid comes out large. A copy to another section reuses an existing preview and only
 * replaces its scan rotation.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.DialogService.DialogResults;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews
{
    public class SectionPreviewTileSetCreator : ISectionPreviewTileSetCreator
    {
        private readonly IMicroscopeManager activeMicroscopeManager;
        private readonly ILayersManagerService layersManagerService;
        private readonly IArrayTomoLayerNameService arrayTomoLayerNameService;
        private readonly ITileLayerManager tileLayerManager;
        private readonly IDialogService dialogService;
        private readonly IArrayTomoLayerCreationService arrayTomoLayerCreationService;

        /// <summary>
        /// Previews are 10% larger than the section in each direction; for example, a 500 µm by 300
        /// µm region gives 550 µm by 330 µm.
        /// </summary>
        private const double sectionPreviewOversizeFactor = 1.1;

        public SectionPreviewTileSetCreator(
            IMicroscopeManager activeMicroscopeManager,
            ILayersManagerService layersManagerService, 
            IArrayTomoLayerNameService arrayTomoLayerNameService,
            ITileLayerManager tileLayerManager,
            IDialogService dialogService,
            IArrayTomoLayerCreationService arrayTomoLayerCreationService)
        {
            this.activeMicroscopeManager = activeMicroscopeManager;
            this.layersManagerService = layersManagerService;
            this.arrayTomoLayerNameService = arrayTomoLayerNameService;
            this.tileLayerManager = tileLayerManager;
            this.dialogService = dialogService;
            this.arrayTomoLayerCreationService = arrayTomoLayerCreationService;
        }

        public ITileLayer CreatePreviewWithCurrentMicroscopeSettings(IAnnotationLayer section, ILayerGroup sectionPreviewLayerGroup, ISectionPreviewCreationParameters sectionPreviewCreationParameters)
        {
            Length width = sectionPreviewCreationParameters.Width * sectionPreviewOversizeFactor;
            Length height = sectionPreviewCreationParameters.Height * sectionPreviewOversizeFactor;

            TileLayerCreationParameters tileSetParameters = new TileLayerCreationParameters(sectionPreviewCreationParameters.Origin, false);
            tileSetParameters.TargetGroup = sectionPreviewLayerGroup;
            tileSetParameters.AreaRotation = sectionPreviewCreationParameters.ScanRotation;
            tileSetParameters.Name = this.arrayTomoLayerNameService.GetSectionPreviewNameForSection(section);
            tileSetParameters.Rows = 1;
            tileSetParameters.Columns = 1;
            tileSetParameters.TileHfw = this.activeMicroscopeManager.Hfw;
            tileSetParameters.TileLayerManager = this.tileLayerManager;
            tileSetParameters.Height = height;
            tileSetParameters.Width = width;
            // The layer is created with the enlarged size, the calculated origin and the scan
            // rotation. Its rows and columns are whatever the service and the later settings
            // produce, and they are checked below.
            ITileLayer tileLayer = this.arrayTomoLayerCreationService.CreateTilesetInSection(sectionPreviewLayerGroup, section, sectionPreviewCreationParameters.Origin, width, height, sectionPreviewCreationParameters.ScanRotation, this.tileLayerManager);

            // The scan rotation is set on the layer directly, converted to the plugin angle type.
            tileLayer.ScanRotation = sectionPreviewCreationParameters.ScanRotation.ToPluginType();
            // Microscope settings are applied before the limits are read, so the HFW check sees
            // the value those settings produced.
            this.tileLayerManager.ApplyMicroscopeSettings(tileLayer);
            ITileLayerLimits limits = this.tileLayerManager.GetLimits(tileLayer);
            // With no limits the HFW is left unchanged. Otherwise an HFW above the maximum is
            // lowered to exactly that maximum.
            if (limits != null && tileLayer.TileHfw.ToBaseType() > limits.TileHfwMax)
            {
                tileLayer.TileHfw = limits.TileHfwMax.ToPluginType();
            }
            // More than 5 rows or columns, for example 6 by 1, only triggers a warning; the layer
            // is still returned as it is.
            if (tileLayer.Rows > 5 || tileLayer.Columns > 5)
            {
                dialogService.ShowMessage(
                    "Oversized Tileset",
                    "The tileset that was created for this preview was exceedingly large.\n" +
                    "This is usually due to having a small field width and a large section.\n" +
                    "If this was unintentional, please manually reduce the rows and columns of this section preview.", 
                    MessageDialog.ButtonPreset.OK,
                    MessageDialog.DialogIcon.Warning);
            }

            return tileLayer;
        }

        public ITileLayer CopyPreviewToOtherSection(ITileLayer previewToCopy, ILayerGroup sectionPreviewLayerGroup, IAnnotationLayer sectionToCopyPreviewTo, ISectionPreviewCreationParameters sectionPreviewCreationParameters)
        {
            // Placement within the target section comes from the copy service; only the scan
            // rotation is then taken from the parameters.
            ITileLayer layer = this.arrayTomoLayerCreationService.CopyTileSetToSection(sectionPreviewLayerGroup, sectionToCopyPreviewTo, previewToCopy);
            layer.ScanRotation = sectionPreviewCreationParameters.ScanRotation.ToPluginType();
            return layer;
        }
    }
}
