/*
 * Turns a mouse-drag selection on the viewer into a new tile set array inside a section. Each
 * AreaSelectionMade event asks the creation service whether the dragged area can be used,
 * publishes the answer as SelectionInSection, and keeps the drag data. NewArrayTileSetCommand
 * later reads that stored drag data, rotates its X/Y position by the stage angle minus the section
 * angle, and asks the creation service to build the array there. CanCreateLayers is recomputed on
 * every project change. Exceptions in either path are logged and shown in an unexpected-error
 * dialog, not rethrown.
 */
using System;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using Point = System.Windows.Point;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public class MouseDragContextMenuViewModel : ViewModelBase
    {
        private readonly IDialogService dialogService;
        private readonly IApplicationService applicationService;
        private readonly ITileLayerManager tileLayerManager;
        private readonly ITileSetArrayCreationService tileSetArrayCreationService;
        private readonly IMicroscopeManager microscopeManager;
        private readonly IATLoggingService loggingService;

        /// <summary>
        /// Drag data from the most recent selection event, read by NewArrayTileSet. It stays null
        /// until the first selection arrives.
        /// </summary>
        private ViewerDragData latestDragArea;
        private bool selectionInSection;
        /// <summary>
        /// Starts false and is only recomputed when the current project changes, not in the
        /// constructor.
        /// </summary>
        private bool canCreateLayers;

        public IMapsAsyncCommand NewArrayTileSetCommand { get; }

        public bool SelectionInSection
        {
            get => selectionInSection;
            set
            {
                if (selectionInSection != value)
                {
                    selectionInSection = value;
                    OnPropertyChanged(nameof(SelectionInSection));
                }
            }
        }

        public bool CanCreateLayers
        {
            get => canCreateLayers;
            set
            {
                if (canCreateLayers != value)
                {
                    canCreateLayers = value;
                    OnPropertyChanged(nameof(CanCreateLayers));
                }
            }
        }

        public MouseDragContextMenuViewModel(
            IDialogService dialogService,
            IApplicationService applicationService,
            IViewerService viewerService,
            ITileLayerManager tileLayerManager,
            ITileSetArrayCreationService tileSetArrayCreationService, 
            IMicroscopeManager microscopeManager,
            IATLoggingService loggingService)
        {
            this.dialogService = dialogService;
            this.applicationService = applicationService;
            this.tileLayerManager = tileLayerManager;
            this.tileSetArrayCreationService = tileSetArrayCreationService;
            this.microscopeManager = microscopeManager;
            this.loggingService = loggingService;

            // The command takes no parameter, so it always works on whatever latestDragArea holds
            // when it runs.
            NewArrayTileSetCommand = new MapsAsyncCommand(_ => NewArrayTileSet(), nameof(NewArrayTileSetCommand));

            viewerService.AreaSelectionMade += AreaSelectionMadeOnViewer;
            applicationService.CurrentProjectChanged += CurrentProjectChanged;
        }

        private void CurrentProjectChanged(object sender, EventArgs eventArgs)
        {
            // True only when a project is open and a tile layer manager was injected.
            CanCreateLayers = applicationService.CurrentProject != null && tileLayerManager != null;
        }

        private void AreaSelectionMadeOnViewer(object sender, AreaSelectionMadeEventArgs areaArgs)
        {
            try
            {
                // The validity check runs before the drag data is stored. If the check throws,
                // latestDragArea keeps the previous selection.
                SelectionInSection = tileSetArrayCreationService.DragDataIsValidForCreation(areaArgs.DragData);
                latestDragArea = areaArgs.DragData;
            }
            catch (Exception ex)
            {
                loggingService.Error($"Error handling area selection changed in {nameof(MouseDragContextMenuViewModel)}. Message: {ex.Message}", ex);
                dialogService.ShowUnexpectedError($"Error handling area selection changed in {nameof(MouseDragContextMenuViewModel)}. Exception: {ex.Message}", ex, true);
            }
        }

        private void NewArrayTileSet()
        {
            try
            {
                var selectionArea = latestDragArea;
                var section = tileSetArrayCreationService.GetSectionThatContainsSelection(selectionArea);
                // A selection that lies in no section is reported to the user, and nothing is
                // created.
                if (section == null)
                {
                    dialogService.ShowMessage("No Section Found", "Could not find section that had selection within it.");
                    return;
                }

                // A stage position with no R value counts as 0 degrees.
                var microscopeAngle = microscopeManager.CurrentStagePosition.R ?? Rendario.Applications.Perseus.Base.Types.Angle.FromDegrees(0);
                var selectionPoint = new Point(selectionArea.X, selectionArea.Y);
                var transformMatrix = System.Windows.Media.Matrix.Identity;
                // The section origin's angle gets the same 0-degree fallback, so a missing angle
                // on either side still gives a difference.
                var sectionAngle = section.Origin.R ?? Rendario.Applications.Perseus.Base.Types.Angle.FromDegrees(0);
                // The array is rotated by the stage angle minus the section angle. For example,
                // stage 30° and section 10° give 20°, and Matrix.Rotate turns the point (1, 0)
                // about the origin into about (0.940, 0.342).
                var arrayRotation = microscopeAngle - sectionAngle;
                transformMatrix.Rotate(arrayRotation.Degrees);
                var transformedPoint = transformMatrix.Transform(selectionPoint);
            
                // The rotated coordinates are wrapped as lengths in meters.
                var mouseXDisplacement = new Rendario.Applications.Perseus.Base.Types.Length(transformedPoint.X, Rendario.Applications.Perseus.Base.Types.Length.LengthUnit.Meter);
                var mouseYDisplacement = new Rendario.Applications.Perseus.Base.Types.Length(transformedPoint.Y, Rendario.Applications.Perseus.Base.Types.Length.LengthUnit.Meter);
                // Z is left null. R is the section origin's raw R, which may be null even though
                // sectionAngle fell back to 0.
                var arrayPosition = new Rendario.Applications.Perseus.Base.Types.Position(mouseXDisplacement, mouseYDisplacement, null, section.Origin.R);
                // The viewer rotation from the drag is added to the same stage-minus-section
                // difference. For example, a viewer rotation of 5° with a 20° difference gives
                // 25°.
                var arrayNewRotation = selectionArea.ViewerRotation + (microscopeAngle - sectionAngle);
                // Width and height are passed as dragged, without the rotation applied to the
                // position.
                tileSetArrayCreationService.CreateTileSetArray(section, arrayPosition, selectionArea.Width, selectionArea.Height, arrayNewRotation, false);
            }
            catch (Exception ex)
            {
                loggingService.Error($"Error creating new tile set array in {nameof(MouseDragContextMenuViewModel)}. Message: {ex.Message}", ex);
                dialogService.ShowUnexpectedError($"Error creating new tile set array in {nameof(MouseDragContextMenuViewModel)}. Exception: {ex.Message}", ex, true);
            }
        }
    }
}
