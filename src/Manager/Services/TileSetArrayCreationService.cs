/*
 * Builds tile set arrays, with one tile set per section, under the current sample array group, and
 * copies existing arrays. Creation first makes a tile set in a starting section. It can cap that
 * tile set's grid at 20 by 20. It then copies it into every other annotation section while a
 * cancellable waiting dialog shows progress. The finished group is registered for synchronization
 * and selected. Drag validation turns a viewer drag rectangle and each section outline into
 * rotated corner polygons, and accepts the drag only when one section fully contains it.
 */
using System;
using System.Linq;
using System.Windows;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews;
using Rendario.Applications.Perseus.Base.Types;
using Maps.Common.Pyramid;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public class TileSetArrayCreationService : ITileSetArrayCreationService
    {
        #region Member Variables

        private readonly ISectionPreviewRegionCalculator sectionPreviewRegionCalculator;
        private readonly IDialogService dialogService;
        private readonly ISelectionService selectionService;
        private readonly IDispatcherService dispatcherService;
        private readonly IArrayTomoLayerHelper arrayTomoLayerHelper;
        private readonly IArrayTomoLayerCreationService arrayTomoLayerCreationService;
        private readonly ITileLayerManager tileLayerManager;
        private readonly IMicroscopeManager microscopeManager;
        private readonly ITileSetArrayService tileSetArrayService;
        private readonly ILayerDeletionHelper layerDeletionHelper;
        private readonly IATLoggingService loggingService;

        #endregion

        #region Constructor

        public TileSetArrayCreationService(
            ISectionPreviewRegionCalculator sectionPreviewRegionCalculator,
            IDialogService dialogService,
            ISelectionService selectionService,
            IDispatcherService dispatcherService,
            IArrayTomoLayerHelper arrayTomoLayerHelper,
            IArrayTomoLayerCreationService arrayTomoLayerCreationService,
            ITileLayerManager tileLayerManager,
            IMicroscopeManager microscopeManager,
            ITileSetArrayService tileSetArrayService,
            ILayerDeletionHelper layerDeletionHelper,
            IATLoggingService loggingService)
        {
            this.sectionPreviewRegionCalculator = sectionPreviewRegionCalculator;
            this.dialogService = dialogService;
            this.selectionService = selectionService;
            this.dispatcherService = dispatcherService;
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            this.arrayTomoLayerCreationService = arrayTomoLayerCreationService;
            this.tileLayerManager = tileLayerManager;
            this.microscopeManager = microscopeManager;
            this.tileSetArrayService = tileSetArrayService;
            this.layerDeletionHelper = layerDeletionHelper;
            this.loggingService = loggingService;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts from the first layer of the current section group and the preview region the
        /// calculator returns for it. Width and height are passed at half the calculated size, so a
        /// 4 mm by 2 mm preview gives a 2 mm by 1 mm tile set request. The size cap stays off.
        /// </summary>
        public void CreateTileSetArray()
        {
            var startingSection = arrayTomoLayerHelper.CurrentSectionGroup.Layers.FirstOrDefault() as IAnnotationLayer;

            // Also thrown when a first layer exists but is not an annotation layer, since the cast
            // then yields null.
            if (startingSection == null)
            {
                throw new NullReferenceException("No sections found in the project. Cannot create a tile set array");
            }

            var creationParameters = sectionPreviewRegionCalculator.CalculateSectionPreviewLocation(startingSection);
            CreateTileSetArray(startingSection, creationParameters.Origin, creationParameters.Width / 2,
                creationParameters.Height / 2, creationParameters.ScanRotation);
        }

        /// <summary>
        /// Runs inside a performance log scope and a waiting dialog, and both close on return or
        /// exception. The first tile set is built in startingSection and then reproduced in the
        /// other sections. Cancelling the dialog stops the copying early, but the partly filled
        /// group is still registered and selected.
        /// </summary>
        public void CreateTileSetArray(IAnnotationLayer startingSection, Position origin, Length width, Length height,
            Angle rotationAngle, bool limitSize = false)
        {
            using (loggingService.LogPerformance("Create Tile Set Array"))
            {
                using (var dialog = dialogService.ShowWaitingDialog("Creating Tile Set Array", "Creating tile sets"))
                {
                    var sectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                    var sampleArrayGroup = arrayTomoLayerHelper.CurrentSampleArrayGroup;

                    // The group is created before any tile set exists, so it has to be removed
                    // again if the first tile set cannot be made.
                    var tilesetArrayGroup = arrayTomoLayerCreationService.CreateTileArrayGroup(sampleArrayGroup);

                    var firstTileSet = arrayTomoLayerCreationService.CreateTilesetInSection(tilesetArrayGroup,
                        startingSection, origin, width, height, rotationAngle, tileLayerManager);

                    // Deleting the group here keeps an empty tile set array out of the layer tree.
                    // Nothing is registered or selected on this path.
                    if (firstTileSet == null)
                    {
                        layerDeletionHelper.TryDeleteLayer(tilesetArrayGroup);
                        return;
                    }

                    // Caps each grid dimension separately at 20, so a 35 by 12 tile set becomes 20
                    // by 12.
                    if (limitSize)
                    {
                        uint maxRowsOrColumns = 20;
                        if (firstTileSet.Columns > maxRowsOrColumns)
                        {
                            firstTileSet.Columns = maxRowsOrColumns;
                        }

                        if (firstTileSet.Rows > maxRowsOrColumns)
                        {
                            firstTileSet.Rows = maxRowsOrColumns;
                        }
                    }

                    // Set on the template before FinishCreatingTileSetArray copies it into the
                    // other sections.
                    firstTileSet.DisableAutoStitching = true;

                    FinishCreatingTileSetArray(firstTileSet, sectionGroup, tilesetArrayGroup, startingSection, dialog);

                    // Runs after the copy loop, so the group already holds every tile set
                    // produced, including after a cancellation.
                    tileSetArrayService.RegisterTileSetArrayForSynchronization(tilesetArrayGroup);

                    // The selection is made through the dispatcher service rather than directly
                    // from this method.
                    dispatcherService.Invoke(() => { selectionService.SelectLayer(tilesetArrayGroup); });
                }
            }
        }

        /// <summary>
        /// True when at least one section fully contains the dragged region, as determined by
        /// GetSectionThatContainsSelection.
        /// </summary>
        public bool DragDataIsValidForCreation(ViewerDragData dragData)
        {
            var sectionThatContainsSelection = GetSectionThatContainsSelection(dragData);
            return sectionThatContainsSelection != null;
        }

        /// <summary>
        /// Returns the first section, in GetAllSections order, whose outline fully contains the
        /// drag rectangle. Returns null when no section does, or when the section group is missing
        /// or empty.
        /// </summary>
        public IAnnotationLayer GetSectionThatContainsSelection(ViewerDragData data)
        {
            if (arrayTomoLayerHelper.CurrentSectionGroup == null ||
                arrayTomoLayerHelper.CurrentSectionGroup.Layers.Count == 0)
            {
                return null;
            }

            var allSections = arrayTomoLayerHelper.GetAllSections();
            foreach (var section in allSections)
            {
                // Current stage rotation, or zero degrees when there is no microscope manager or
                // no rotation value. It is read again for every section.
                var stageRotation = microscopeManager?.CurrentStagePosition.R ?? Angle.FromDegrees(0);
                // The section outline is rotated by the section's stored stage rotation and its
                // own rotation. The drag region is rotated by the live stage rotation and the
                // viewer rotation.
                var sectionVertices = AdjustRectangleForRotations(section.Origin, section.Width, section.Height,
                    section.StageRotation, section.Rotation);
                // The drag coordinates are read as meters and treated as the rectangle's centre,
                // the same way section origins are treated.
                var region = new Position(Length.FromMeters(data.X), Length.FromMeters(data.Y));
                var regionVertices = AdjustRectangleForRotations(region, data.Width, data.Height, stageRotation,
                    data.ViewerRotation);

                var sectionPoints = new Point[]
                {
                    GetPointFromPosition(sectionVertices[0]),
                    GetPointFromPosition(sectionVertices[1]),
                    GetPointFromPosition(sectionVertices[2]),
                    GetPointFromPosition(sectionVertices[3])
                };

                // Only the section corners go through the section's Transform; the region corners
                // are compared as computed.
                section.Transform.Transform(sectionPoints);

                // Containment must be complete, so a region that crosses a section edge matches no
                // section.
                var isRegionContainedInSection = Utilities.IsPolygonAFullyContainedInPolygonB(
                    new Point[]
                    {
                        GetPointFromPosition(regionVertices[0]),
                        GetPointFromPosition(regionVertices[1]),
                        GetPointFromPosition(regionVertices[2]),
                        GetPointFromPosition(regionVertices[3])
                    }, sectionPoints);
                if (isRegionContainedInSection)
                {
                    return section;
                }
            }

            return null;
        }

        /// <summary>
        /// Duplicates the currently selected layer group under the current sample array group,
        /// using a name the user enters.
        /// </summary>
        public void CopySelectedTileSetArray()
        {
            using (loggingService.LogPerformance("Create Tile Set Array"))
            {
                var originalTileSetArrayGroup = selectionService.CurrentLayer as ILayerGroup;
                var sampleArrayGroup = arrayTomoLayerHelper.CurrentSampleArrayGroup;

                // The suggested name appends " Copy" to the original, so "Array A" is offered as
                // "Array A Copy".
                var rename = dialogService.PromptForString("Tile Set Array Copy",
                    "Enter a name for the new copy of the tile set array", originalTileSetArrayGroup.DisplayName + " Copy");

                // Cancelling the prompt returns before the destination group is created, so
                // nothing is left behind.
                if (rename.Result == MessageDialog.Result.Cancel)
                {
                    return;
                }

                var destinationTileSetArrayGroup = arrayTomoLayerCreationService.CreateTileArrayGroup(sampleArrayGroup);
                destinationTileSetArrayGroup.DisplayName = rename.Value;

                using (var dialog = dialogService.ShowWaitingDialog("Generating copy of tile set array. Please wait...",
                           "Copying"))
                {
                    dialog.IsCancelVisible = true;

                    // Iterates a snapshot of the source layers, so changes to the group during
                    // copying do not affect the loop.
                    var layers = originalTileSetArrayGroup.Layers.ToList();

                    // Progress counts only tile layers, matching the layers actually copied. With
                    // 4 tile layers, the first copy shows "Copying: 1 / 4" and 25 percent.
                    var numLayers = layers.Count(layer => layer is ITileLayer);
                    var i = 0.0d;
                    foreach (var layer in layers)
                    {
                        if (!(layer is ITileLayer tileLayer))
                        {
                            continue;
                        }

                        var section = arrayTomoLayerHelper.FindSectionThatHasTileLayer(tileLayer);

                        arrayTomoLayerCreationService.CopyTileSetToSection(destinationTileSetArrayGroup, section, tileLayer);

                        i++;
                        dialog.Content.Description = $"Copying: {i} / {numLayers}";
                        dialog.Content.UpdateProgress(100 * i / numLayers);
                        // Cancellation is checked only after a copy finishes, so the layer in
                        // progress always completes. The partial copy is still registered below.
                        if (dialog.CancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }

                tileSetArrayService.RegisterTileSetArrayForSynchronization(destinationTileSetArrayGroup);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies firstTileSet into every annotation layer of the section group except
        /// firstSection, updating the shared dialog and stopping when it is cancelled.
        /// </summary>
        private void FinishCreatingTileSetArray(ITileLayer firstTileSet, ILayerGroup sectionGroup,
            ILayerGroup tilesetArrayGroup, IAnnotationLayer firstSection,
            IProgressDialogViewModel<IProgressContentViewModel> dialog)
        {
            // The total counts every layer in the group. i starts at 1 because the first section
            // already has its tile set, so with 5 sections the first copy shows "Creating: 2 / 5"
            // and 40 percent.
            var numSections = sectionGroup.Layers.Count;
            var i = 1.0d;
            foreach (var sectionLayer in sectionGroup.Layers)
            {
                // Skips layers that are not annotation layers, and skips the starting section,
                // which already holds the template.
                if (!(sectionLayer is IAnnotationLayer currentSection) || currentSection.Equals(firstSection))
                {
                    continue;
                }

                i++;
                dialog.Content.Description = $"Creating: {i} / {numSections}";
                arrayTomoLayerCreationService.CopyTileSetToSection(tilesetArrayGroup, currentSection, firstTileSet);

                dialog.Content.UpdateProgress(100 * i / numSections);
                if (dialog.CancellationToken.IsCancellationRequested)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the four corners of a rectangle centred on rectangleOrigin after two rotations.
        /// The corners are ordered top-left, top-right, bottom-right, bottom-left, so consecutive
        /// points form the outline's edges. For origin (10, 20) µm, width 4 µm and height 2 µm, the
        /// unrotated corners are (8, 21), (12, 21), (12, 19) and (8, 19).
        /// </summary>
        private Position[] AdjustRectangleForRotations(Position rectangleOrigin, Length rectangleWidth,
            Length rectangleHeight, Angle stageRotation, Angle compucentricRotation)
        {
            var zeroOrigin = new Position(Length.FromMicrometers(0.0), Length.FromMicrometers(0.0));
            var rectBottomLeft = new Position(rectangleOrigin.X.Value - (rectangleWidth / 2),
                rectangleOrigin.Y.Value - (rectangleHeight / 2));
            var rectBottomRight = new Position(rectangleOrigin.X.Value + (rectangleWidth / 2),
                rectangleOrigin.Y.Value - (rectangleHeight / 2));
            var rectTopRight = new Position(rectangleOrigin.X.Value + (rectangleWidth / 2),
                rectangleOrigin.Y.Value + (rectangleHeight / 2));
            var rectTopLeft = new Position(rectangleOrigin.X.Value - (rectangleWidth / 2),
                rectangleOrigin.Y.Value + (rectangleHeight / 2));
            var rectVertices = new Position[]
            {
                rectTopLeft,
                rectTopRight,
                rectBottomRight,
                rectBottomLeft
            };

            // The centre is rotated about the zero origin by the stage rotation, so the second
            // rotation can pivot about where the centre ends up.
            var zeroOriginAdjustedForStageRotation =
                MathHelper.AdjustPositionForRotation(stageRotation, rectangleOrigin, zeroOrigin);
            // First pass: each corner is rotated about the zero origin by the stage rotation.
            var rectVerticesAdjustedForStageRotation = AdjustPositionsByRotation(rectVertices, zeroOrigin, stageRotation);

            // Second pass: the stage-rotated corners are rotated by compucentricRotation about the
            // rotated centre.
            var rectVerticesAdjustedForCompuRotation = AdjustPositionsByRotation(
                rectVerticesAdjustedForStageRotation, zeroOriginAdjustedForStageRotation, compucentricRotation);

            return rectVerticesAdjustedForCompuRotation;
        }

        /// <summary>
        /// Applies one rotation about one point to each position and returns a new array of the
        /// same length, leaving the input array unchanged.
        /// </summary>
        private Position[] AdjustPositionsByRotation(Position[] positionsToAdjust, Position rotationPoint,
            Angle rotation)
        {
            var adjustedPositions = new Position[positionsToAdjust.Length];

            for (var i = 0; i < positionsToAdjust.Length; i++)
            {
                adjustedPositions[i] =
                    MathHelper.AdjustPositionForRotation(rotation, positionsToAdjust[i], rotationPoint);
            }

            return adjustedPositions;
        }

        /// <summary>
        /// Converts a position to a WPF Point in meters, and throws MissingFieldException when
        /// either coordinate has no value.
        /// </summary>
        private Point GetPointFromPosition(Position position)
        {
            if (!position.X.HasValue || !position.Y.HasValue)
            {
                throw new MissingFieldException("passed position missing x or y values");
            }

            return new Point(position.X.Value.Meters, position.Y.Value.Meters);
        }

        #endregion Private Methods
    }
}
