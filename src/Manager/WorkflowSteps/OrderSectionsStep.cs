/*
 * Workflow step that lets the user set the sequence of the sections the workflow found. The user
 * can draw a straight line or a freehand stroke across sections in the viewer, or move single
 * entries up and down. Drawn points are densified and hit-tested against each section's rotated
 * rectangle. Sections that are hit are appended to OrderedList in the order the stroke reaches
 * them, removed from UnorderedList, and labelled with a 1-based number in their center. The step
 * completes once nothing is left unordered or the workflow already holds a saved order. On
 * completion, ReOrderSections moves the section and preview layers in the layer manager and stores
 * the sequence in workflow.FoundSections.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class OrderSectionsStep : ArrayTomoWorkflowStep
    {
        private readonly IMicroscopeManager microscopeManager;
        private readonly IViewerInteractionService viewerInteractionService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IViewerSuspendService viewerSuspendService;
        private readonly ISelectionService selectionService;
        private readonly IApplicationHotKeysService appHotKeysService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        /// <summary>
        /// Sections in the user's chosen sequence; the entry at index i carries the label i + 1.
        /// </summary>
        private List<IAnnotationLayer> orderedList;
        /// <summary>
        /// Found sections not yet placed in OrderedList; drawing can complete the step only once
        /// this is empty.
        /// </summary>
        private List<IAnnotationLayer> unorderedList;

        public System.Drawing.Color OrderedSectionColor => arrayTomoLayerHelper.SuccessStateSectionColor;

        public List<IAnnotationLayer> OrderedList
        {
            get => orderedList; 
            // Only reassignment raises OrderedListChanged; in-place edits such as Clear, Add or
            // Remove need an explicit TriggerChange, which the methods below add after editing.
            set
            {
                orderedList = value;
                TriggerChange(OrderedListChanged);
            }
        }
        public event EventHandler OrderedListChanged;

        public List<IAnnotationLayer> UnorderedList
        {
            get => unorderedList;
            set
            {
                unorderedList = value;
                TriggerChange(UnorderedListChanged);
            }
        }
        public event EventHandler UnorderedListChanged;

        /// <summary>
        /// Read by the two tool loops: while it equals Line or Freeform, the matching loop keeps
        /// requesting strokes after its hotkey is released.
        /// </summary>
        public ToolState toolState;

        public enum ToolState
        {
            Default,
            Line,
            Freeform
        }

        public event EventHandler FreeformOrderModeRequested;

        public event EventHandler LineOrderModeRequested;

        public event EventHandler DefaultModeRequested;

        public event EventHandler<IAnnotationLayer> SectionSelected;

        #region Constructors

        public OrderSectionsStep(IViewerInteractionService viewerInteractionService,
                                 ISelectionService selectionService,
                                 ILayersManagerService layersManagerService,
                                 IViewerSuspendService viewerSuspendService,
                                 IMicroscopeManager microscopeManager,
                                 IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService,
                                 IArrayTomoWorkflow workflow,
                                 IArrayTomoLayerHelper arrayTomoLayerHelper, 
                                 IDialogService dialogService,
                                 IDialogFactoryService dialogFactoryService,
                                 IArrayTomoCleanUpService arrayTomoCleanUpService,
                                 IApplicationHotKeysService applicationHotKeysService,
                                 IATLoggingService loggingService)
            : base("Define Section Sequence", workflow, arrayTomoLayerHelper, dialogService, dialogFactoryService, arrayTomoCleanUpService, loggingService)
        {
            this.microscopeManager = microscopeManager;
            this.viewerSuspendService = viewerSuspendService;
            this.layersManagerService = layersManagerService;
            this.viewerInteractionService = viewerInteractionService;
            this.selectionService = selectionService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;

            // Assigned through the properties so listeners receive the change events from the
            // start.
            OrderedList = new List<IAnnotationLayer>();
            UnorderedList = new List<IAnnotationLayer>();

            this.appHotKeysService = applicationHotKeysService;

            workflow.WorkflowClosed += Workflow_WorkflowClosed;
            selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;
        }

        #endregion Constructors

        #region step logic

        protected override void OnStepSelected()
        {
            base.OnStepSelected();
            // Removing before adding keeps a single subscription when the step is selected again,
            // so one key press is not handled twice.
            appHotKeysService.AppKeyUpPressed -= applicationHotkeysService_AppKeyUpPressed;
            appHotKeysService.AppKeyUpPressed += applicationHotkeysService_AppKeyUpPressed;

            appHotKeysService.AppKeyDownPressed -= applicationHotkeysService_AppKeyDownPressed;
            appHotKeysService.AppKeyDownPressed += applicationHotkeysService_AppKeyDownPressed;
        }

        protected override void OnStepLeft()
        {
            base.OnStepLeft();

            UseDefaultTool();
            ResetSectionColors();
        }

        protected override void OnStepCompleted()
        {
            base.OnStepCompleted();

            // Colors and labels are reset first; ReOrderSections still reads OrderedList
            // afterwards to move the layers in that sequence.
            UseDefaultTool();
            ResetSectionColors();
            ReOrderSections();
        }

        public override void DetermineStepState()
        {
            base.DetermineStepState();

	        workflow.CheckForFoundSections();
            // With a saved order every found section counts as ordered and UnorderedList below
            // ends up empty; otherwise OrderedList stays empty and all found sections become
            // unordered.
            OrderedList.Clear();
			if (workflow.HasOrderedSections)
	        {
		        OrderedList = workflow.FoundSections;
	        }

            // Suspending drawing batches the color and label changes of all sections into one
            // redraw.
            using (viewerSuspendService.SuspendDrawing("updating section colors"))
            {
                foreach (var section in OrderedList)
                {
                    section.Color = OrderedSectionColor;
                }

                UnorderedList = workflow.FoundSections.Where((section) => !OrderedList.Contains(section)).ToList();

                RefreshAllIndices();
            }

            UseDefaultTool();

            // Raised explicitly because Clear changes OrderedList in place without passing through
            // the setter.
            TriggerChange(OrderedListChanged);
            TriggerChange(UnorderedListChanged);

            CheckIfStepIsComplete();
        }

        #endregion step logic

        #region UI events

        private void applicationHotkeysService_AppKeyUpPressed(object? sender, KeyEventArgs e)
        {
            // Releasing any key while this step is current ends the active drawing tool.
            if (IsCurrentStep)
            {
                UseDefaultTool();
            }
        }

        private void applicationHotkeysService_AppKeyDownPressed(object? sender, KeyEventArgs e)
        {
            if (IsCurrentStep)
            {
                if (e.Key == Key.S)
                {
                    // The task is not awaited; each tool method catches and shows its own
                    // exceptions.
                    _ = UseLineOrderTool();
                    return;
                }
                if (e.Key == Key.F)
                {
                    _ = UseFreeformOrderTool();
                    return;
                }
                if (e.Key == Key.Escape)
                {
                    UseDefaultTool();
                }
            }
        }

        public void ResetOrder()
        {
            try
            {
                ResetSectionColors();

                OrderedList.Clear();
                TriggerChange(OrderedListChanged);

                UnorderedList = workflow.FoundSections;
                TriggerChange(UnorderedListChanged);

                // With the saved-order flag cleared, completion depends only on UnorderedList
                // being empty, and ReOrderSections runs again when the step completes.
                workflow.HasOrderedSections = false;
                CheckIfStepIsComplete();
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to reset section order.", ex);
            }
        }

        public async Task UseLineOrderTool()
        {
            try
            {
                TriggerChange(LineOrderModeRequested);

                // Keeps taking lines while S is held or the line state is set, so several strokes
                // can extend the order in one session.
                while (appHotKeysService.IsKeyPressed(Key.S) || toolState == ToolState.Line)
                {
                    var lineResult = await viewerInteractionService.RequestLineSelect();
                    // Cancelling leaves the loop, and the finally block still restores the default
                    // tool if the line state is set.
                    if (lineResult.Canceled) return;

                    // R! requires the stage position to carry a rotation; without one the
                    // exception is caught below and shown.
                    double currentStageRotationAngle = microscopeManager.CurrentStagePosition.R!.Value.Degrees;
                    var rotationMatrix = Matrix.Identity;
                    // Points are rotated by the negative stage angle, which
                    // BuildOrderedSectionListViaDrawnLine undoes by rotating every point by the
                    // positive angle. Line points therefore reach the hit test in the frame they
                    // were selected in, while freehand points get only the positive rotation.
                    rotationMatrix.Rotate(-currentStageRotationAngle);

                    var rotatedSelectedLine = new List<Position>();
                    foreach (var point in lineResult.Points)
                    {
                        var imageCenteredPoint = new Point(point.X!.Value.Meters, point.Y!.Value.Meters);
                        imageCenteredPoint = rotationMatrix.Transform(imageCenteredPoint);
                        // Z is left null and R records the stage angle in degrees.
                        rotatedSelectedLine.Add(new Position(imageCenteredPoint.X, imageCenteredPoint.Y, null, currentStageRotationAngle));
                    }

                    var fullListOfPoints = InflateStagePositionsCollection(rotatedSelectedLine);

                    UpdateOrderFromListOfStagePoints(fullListOfPoints);
                }
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to use line ordering tool.", ex);
            }
            finally
            {
                // Falls back only when still in line mode, so a switch to another tool in the
                // meantime is not undone.
                if (toolState == ToolState.Line) UseDefaultTool();
            }
        }

        public async Task UseFreeformOrderTool()
        {
            try
            {
                TriggerChange(FreeformOrderModeRequested);

                while ( appHotKeysService.IsKeyPressed(Key.F) || toolState == ToolState.Freeform)
                {
                    var drawResult = await viewerInteractionService.RequestFreeHandCoordinateLine();
                    if (drawResult.Canceled) return;
                    
                    // Freehand results already hold stage points and are densified without the
                    // extra rotation the line tool applies.
                    var fullListOfPoints = InflateStagePositionsCollection(drawResult.StagePoints);

                    UpdateOrderFromListOfStagePoints(fullListOfPoints);
                }
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to use freeform ordering tool.", ex);
            }
            finally
            {
                if (toolState == ToolState.Freeform) UseDefaultTool();
            }
        }

        public void MoveSectionDown(int selectedItemIndex)
        {
            // The index needs a following entry; moving the last entry down makes the list indexer
            // throw ArgumentOutOfRangeException, which nothing here catches.
            var selectedSectionDown = OrderedList[selectedItemIndex];
            UpdateSectionPlacement(selectedSectionDown, selectedItemIndex, selectedItemIndex + 1);
        }

        public void MoveSectionUp(int selectedItemIndex)
        {
            // The index must be at least 1; moving entry 0 up uses index -1, and the list indexer
            // throws.
            var selectedSectionUp = OrderedList[selectedItemIndex];
            UpdateSectionPlacement(selectedSectionUp, selectedItemIndex, selectedItemIndex - 1);
        }

        public void SelectCurrentSection(int selectedItemIndex)
        {
            IAnnotationLayer currentSection = OrderedList[selectedItemIndex];
            selectionService.SelectLayer(currentSection);
        }

        #endregion UI events

        #region Helper Methods

        public void UseDefaultTool()
        {
            try
            {
                viewerInteractionService.RequestResetToDefaultControl();
                TriggerChange(DefaultModeRequested);
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to use default tool.", ex);
            }
        }

        private void UpdateSectionPlacement(IAnnotationLayer section, int currentIndex, int targetIndex)
        {
            // Swaps the two entries: the former occupant of the target slot moves to currentIndex,
            // and the section takes the target slot.
            OrderedList[currentIndex] = OrderedList[targetIndex];
            OrderedList[targetIndex] = section;

            TriggerChange(OrderedListChanged);

            // Clearing the flag makes ReOrderSections write the edited sequence back when the step
            // completes.
            workflow.HasOrderedSections = false;

            // Only the label text is renumbered; DisplayNotesInCenter keeps the value
            // RefreshAllIndices gave it.
            for (int i = 0; i < OrderedList.Count; i++)
            {
                OrderedList[i].Notes = (i + 1).ToString();
            }
        }

        private void UpdateOrderFromListOfStagePoints(List<Position> fullListOfPoints)
        {
            using (dialogService.ShowWaitingDialog("Updating Section Order. Please wait...", "Updating Section Order"))
            {
                var sectionsWithPointIndex = BuildOrderedSectionListViaDrawnLine(fullListOfPoints).ToList();

                // Ascending first-hit index puts sections in stroke order; for example A first hit
                // at point 7 and B at point 2 gives B, then A.
                sectionsWithPointIndex.Sort((section1, section2) =>section1.Value.CompareTo(section2.Value));
                UpdateOrderedListsFromDrawnResults(sectionsWithPointIndex);
            }
        }

        private void UpdateOrderedListsFromDrawnResults(List<KeyValuePair<IAnnotationLayer, int>> sectionsWithPointIndex)
        {
            // A stroke that hits nothing leaves a saved order intact.
            if (sectionsWithPointIndex.Count > 0)
            {
                workflow.HasOrderedSections = false;
            }

            foreach (var foundSection in sectionsWithPointIndex)
            {
                var orderedSection = foundSection.Key;

                // A section hit again moves to the end; for example ordered A, B, C with a stroke
                // hitting B then D gives A, C, B, D.
                if (OrderedList.Contains(orderedSection))
                {
                    OrderedList.Remove(orderedSection);
                }

                OrderedList.Add(orderedSection);
                orderedSection.Color = OrderedSectionColor;

                if (UnorderedList.Contains(orderedSection))
                {
                    UnorderedList.Remove(orderedSection);
                }
            }

            TriggerChange(OrderedListChanged);
            TriggerChange(UnorderedListChanged);

            RefreshAllIndices();
            // Set from UnorderedList here, then recomputed by CheckIfStepIsComplete, which also
            // accepts a saved order.
            IsCompleted = UnorderedList.Count == 0;

            CheckIfStepIsComplete();
        }

        private Dictionary<IAnnotationLayer, int> BuildOrderedSectionListViaDrawnLine(List<Position> fullListOfPoints)
        {
            // Maps each section the stroke touches to the index of the first stroke point inside
            // it.
            var orderedSections = new Dictionary<IAnnotationLayer, int>();
            var firstHitPointIndex = 0;
            double currentStageRotationAngle = microscopeManager.CurrentStagePosition.R!.Value.Degrees;
            var stageRotationMatrix = Matrix.Identity;
            // Points and section centers get the same positive stage rotation so both lie in one
            // frame.
            stageRotationMatrix.Rotate(currentStageRotationAngle);

            foreach (var section in workflow.FoundSections)
            {
                // Reset for each section so a miss is not confused with a hit on the previous
                // section.
                firstHitPointIndex = -1;
                var sectionRegion = arrayTomoLayerHelper.GetTransformedSectionRegion(section);
                var sectionCenter = stageRotationMatrix.Transform(new Point(sectionRegion.X.Meters, sectionRegion.Y.Meters));

                // Axis-aligned rectangle of the section's width and height, centered on the
                // rotated center.
                var sectionRect = new Rect(sectionCenter.X - sectionRegion.Width.Meters / 2,
                                           sectionCenter.Y - sectionRegion.Height.Meters / 2,
                                           sectionRegion.Width.Meters,
                                           sectionRegion.Height.Meters);
                var matrix = Matrix.Identity;
                // Rotating each point about the center by the negative of the section's two angles
                // lets the axis-aligned Contains test stand in for a test against the rotated
                // section rectangle.
                matrix.RotateAt(-(Angle.FromRadians(sectionRegion.RotationAngle.Radians).Degrees + sectionRegion.Angle.Degrees), sectionCenter.X, sectionCenter.Y);

                for (var i = 0; i < fullListOfPoints.Count; i++)
                {
                    var point = fullListOfPoints[i];
                    var rotatedPoint = stageRotationMatrix.Transform(new Point(point.X!.Value.Meters, point.Y!.Value.Meters));
                    var transformedPoint = matrix.Transform(rotatedPoint);
                    if (sectionRect.Contains(transformedPoint.X, transformedPoint.Y))
                    {
                        firstHitPointIndex = i;
                        break;
                    }
                }

                if (firstHitPointIndex != -1)
                {
                    // Sections never hit are left out and stay in UnorderedList.
                    orderedSections.Add(section, firstHitPointIndex);
                }
            }

            return orderedSections;
        }

        private List<Position> InflateStagePositionsCollection(List<Position> originalDrawnList)
        {
            // First throws InvalidOperationException when no sections were found, and
            // originalDrawnList[0] needs at least one point; the callers' catch blocks show either
            // error. The first found section alone sets the step size.
            var sampleSection = workflow.FoundSections.First();
            var smallestSectionDimension = new Length(Math.Min(sampleSection.Width.Micrometers, sampleSection.Height.Micrometers), Length.LengthUnit.Micrometer);

            var drawnList = new List<Position>();
            var currentPosition = originalDrawnList[0];
            for (int index = 1; index < originalDrawnList.Count; index++)
            {
                drawnList.Add(currentPosition);

                var nextPosition = originalDrawnList[index];
                var distance = FindDistanceBetweenPositions(currentPosition, nextPosition);
                // Step size is a quarter of the smaller section side. For a 40 × 60 µm section the
                // step is 10 µm, and a 35 µm segment gives incrCount 3 with two added points about
                // 11.67 µm apart. Spacing then stays below half the smaller side, so a segment
                // cannot cross a section without a point landing inside.
                Length incrementalDistance = smallestSectionDimension / 4;
                if (distance > incrementalDistance)
                {
                    int incrCount = (int)(distance.Micrometers / incrementalDistance.Micrometers);
                    var interpolatedX = (nextPosition.X!.Value - currentPosition.X!.Value) / incrCount;
                    var interpolatedY = (nextPosition.Y!.Value - currentPosition.Y!.Value) / incrCount;

                    for (int count = 1; count < incrCount; count++)
                    {
                        // Interpolated points copy Z and R from the segment's start point.
                        drawnList.Add(new Position(currentPosition.X + interpolatedX * count,
                                                   currentPosition.Y + interpolatedY * count,
                                                   currentPosition.Z,
                                                   currentPosition.R));
                    }
                }
                currentPosition = nextPosition;
            }
            // The loop adds only segment start points, so the final drawn point is appended here;
            // a single-point stroke yields just that point.
            drawnList.Add(currentPosition);

            return drawnList; 
        }

        /// <summary>
        /// Plain Euclidean distance in the XY plane in micrometers; Z and R are ignored.
        /// </summary>
        private Length FindDistanceBetweenPositions(Position pos1, Position pos2)
        {
            var pos1X = pos1.X!.Value.Micrometers;
            var pos1Y = pos1.Y!.Value.Micrometers;

            var pos2X = pos2.X!.Value.Micrometers;
            var pos2Y = pos2.Y!.Value.Micrometers;

            return new Length(Math.Sqrt(Math.Pow(pos2X - pos1X, 2) + Math.Pow((pos2Y - pos1Y), 2)), Length.LengthUnit.Micrometer);
        }

        private void CheckIfStepIsComplete()
        {
            // Complete when a saved order exists or no section is left unordered; with no found
            // sections this is true at once.
            IsCompleted = workflow.HasOrderedSections || UnorderedList.Count == 0;

            if (IsCompleted)
            {
                UseDefaultTool();
            }
        }

        private void ResetSectionColors()
        {
            // Only ordered sections are recolored and unlabelled; unordered ones keep their
            // current color.
            foreach (var section in OrderedList)
            {
                section.Color = arrayTomoLayerHelper.DefaultSectionColor;
            }

            ResetSectionsShownIndices();
        }

        private void ResetSectionsShownIndices()
        {
            foreach (var section in OrderedList)
            {
                section.DisplayNotesInCenter = false;
                section.Notes = string.Empty;
            }
        }

        private void RefreshAllIndices()
        {
            // Ordered sections show their 1-based position in their center; unordered ones have
            // their label cleared and hidden.
            for (int i = 0; i < OrderedList.Count; i++)
            {
                OrderedList[i].DisplayNotesInCenter = true;
                OrderedList[i].Notes = (i + 1).ToString();
            }

            foreach (var section in UnorderedList)
            {
                section.DisplayNotesInCenter = false;
                section.Notes = string.Empty;
            }
        }

        private void ReOrderSections()
        {
            // Runs only when no saved order exists, so completing again without edits moves no
            // layers.
            if (!workflow.HasOrderedSections)
            {
                using (var waitDlg = dialogService.ShowWaitingDialog("Ordering Sections. Please wait...", "Ordering Sections"))
                {
                    var currentSectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;

                    var currentLayerIndex = 0;
                    var sortedSections = new List<IAnnotationLayer>();
                    foreach (var section in OrderedList)
                    {
                        sortedSections.Add(section);
                        // Each section goes into the current section group at its sequence index.
                        layersManagerService.MoveLayer(section, currentSectionGroup, currentLayerIndex);
                        currentLayerIndex++;

                        // Progress in percent; with four sections it reports 25, 50, 75 and 100.
                        waitDlg.Content.UpdateProgress(100.0 * currentLayerIndex / OrderedList.Count);
                    }

                    arrayTomoCleanUpService.CorrectSectionOrder();
                    // Stores a new list in sequence order and marks the order as saved before the
                    // preview layers are handled.
                    workflow.FoundSections = sortedSections;
                    workflow.HasOrderedSections = true;
                }

                try
                {
                    // Maps sections to the identifiers of their preview layers; sections without
                    // an entry, or whose preview is not found, are skipped.
                    var lookupTable = workflow.GetSectionPreviewLUT();
                    if (lookupTable.Count > 0)
                    {
                        using (dialogService.ShowWaitingDialog("Updating Section Preview Layers. Please wait...", "Updating Section Preview Layers"))
                        {
                            var currentPreviewIndex = 0;
                            var sortedSectionsForPreviews = OrderedList.ToList();
                            // Previews are moved in reverse sequence, so the last section's
                            // preview gets index 0 in the preview group.
                            sortedSectionsForPreviews.Reverse();
                            foreach (var section in sortedSectionsForPreviews)
                            {
                                if (lookupTable.ContainsKey(section))
                                {
                                    var associatedPreview = layersManagerService.FindLayer(lookupTable[section]);
                                    if (associatedPreview is not null)
                                    {
                                        layersManagerService.MoveLayer(associatedPreview, workflow.ATSectionPreviewGroup, currentPreviewIndex);
                                        currentPreviewIndex++;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure is only logged; the section order saved above stays in place.
                    loggingService.Error("Error trying to reorder section previews after section reordering.", ex);
                }
            }
        }

        private void Workflow_WorkflowClosed(object? sender, EventArgs eventArgs)
        {
            // Clears colors and labels only if the workflow closes while this step is current.
            if (IsCurrentStep)
            {
                ResetSectionColors();
            }
        }

        private void SelectionService_CurrentLayerChanged(object? sender, EventArgs e)
        {
            if (!IsCurrentStep)
            {
                return;
            }

            if (selectionService.CurrentLayer is not IAnnotationLayer currentLayer)
            {
                return;
            }

            // SectionSelected is raised only for annotation layers that belong to array
            // tomography.
            if (arrayTomoLayerTypeIdentifierService.IsLayerFromArrayTomo(currentLayer))
            {
                SectionSelected?.Invoke(this, currentLayer);
            }
        }

        #endregion Helper Methods
    }
}
