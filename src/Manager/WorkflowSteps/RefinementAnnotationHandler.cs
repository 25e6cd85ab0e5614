/*
 * Manages the two preview rectangles shown while refining one section layer: a full-section result
 * and a smaller cutout result, both created inside the workflow's refinement preview group.
 * Callers create a result from a rectangle, then show or hide it, and each Show call recolors both
 * results from the latest RefinementState before making one visible. For manual adjustment the
 * cutout is unlocked and selected, and each finished drag is forwarded as a CutoutMoved offset
 * until StopEdit locks it again. ApplyRefinement maps the full result's stage position back into
 * the section's local frame and writes it into the section's origin and rotation.
 */
using System;
using System.Drawing;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.Extensions;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class RefinementAnnotationHandler : IRefinementAnnotationHandler
    {
        /// <summary>
        /// These colors are read at each recolor, so reassigning one affects only results recolored
        /// afterwards; UnRefined and FailedOnFull both use UnRefinedColor.
        /// </summary>
        public static Color RefinedColor = Color.LimeGreen;
        public static Color ManuallyAdjustingColor = Color.Blue;
        public static Color UnRefinedColor = Color.Red;
        public static Color MarkedForDeletionColor = Color.DarkGray;
        /// <summary>
        /// Last value passed to UpdateState; it picks the result colors and gates ApplyRefinement.
        /// </summary>
        private RefinementState latestState;
        private readonly IArrayTomoWorkflow workflow;
        private readonly IAnnotationLayer section;
        /// <summary>
        /// Each result layer is null until its Create method runs, and is set back to null when
        /// RemoveOldLayerIfExisting deletes it.
        /// </summary>
        private IAnnotationLayer refinementResultFull;
        private IAnnotationLayer refinementResultCutout;
        private readonly ISelectionService selectionService;
        private readonly IRefinementPositioningService refinementPositioningService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IAnnotationManager annotationManager;
        private readonly IArrayTomoLayerCreationService arrayTomoLayerCreationService;

        public Guid SectionId => section.Guid;

        public string SectionName => section.DisplayName;

        public Angle SectionStageRotation => section.StageRotation;

        /// <summary>
        /// CutoutMoved carries the X, Y and rotation deltas of each finished cutout drag while
        /// editing is enabled; SelectedByUser fires when the selection lands on the section or on
        /// either result layer.
        /// </summary>
        public event EventHandler<PhysicalOffset> CutoutMoved;
        public event EventHandler SelectedByUser;

        public RefinementAnnotationHandler(IArrayTomoWorkflow workflow,
                                           IAnnotationLayer section,
                                           ISelectionService selectionService,
                                           IRefinementPositioningService refinementPositioningService,
                                           ILayersManagerService layersManagerService,
                                           IAnnotationManager annotationManager,
                                           IArrayTomoLayerCreationService arrayTomoLayerCreationService)
        {
            this.workflow = workflow;
            this.section = section;
            this.selectionService = selectionService;
            this.refinementPositioningService = refinementPositioningService;
            this.layersManagerService = layersManagerService;
            this.arrayTomoLayerCreationService = arrayTomoLayerCreationService;
            // Selection tracking starts here, before any result layer exists, so a selection of
            // the section itself can already raise SelectedByUser.
            this.selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;
            this.annotationManager = annotationManager;
        }

        

        public IRectanglePosition GetOriginalSectionPlacement()
        {
            return refinementPositioningService.GetTransformedSectionRegionWithAnyStageRotationRemoved(section);
        }

        public void CreateFullSectionResult(IRectanglePosition rectanglePosition)
        {
            // Any previous full result is deleted first so the handler keeps one full result; the
            // new layer starts locked and hidden until ShowFullSectionResult.
            RemoveOldLayerIfExisting(ref refinementResultFull);
            refinementResultFull = CreateRefinementResultAnnotationLayer(rectanglePosition, SectionName + " Full", false);
        }

        public void CreateCutoutResult(IRectanglePosition rectanglePosition)
        {
            RemoveOldLayerIfExisting(ref refinementResultCutout);
            // Same steps as the full result, but the cutout layer is created with the crosshair
            // flag set to true.
            refinementResultCutout = CreateRefinementResultAnnotationLayer(rectanglePosition, SectionName + " Cutout", true);
        }

        
        public void ShowFullSectionResult()
        {
            // Recoloring before showing makes the result appear in the latest state's color even
            // if UpdateState ran while it was hidden.
            UpdateColorBasedOnState();
            ToggleAnnotationVisibility(refinementResultFull, true);
        }

        public void HideFullSectionResult()
        {
            ToggleAnnotationVisibility(refinementResultFull, false);
        }

        public void ShowCutoutResult()
        {
            UpdateColorBasedOnState();
            ToggleAnnotationVisibility(refinementResultCutout, true);
        }

        public void HideCutoutResult()
        {
            ToggleAnnotationVisibility(refinementResultCutout, false);
        }

        public void EnableCutoutEditing()
        {
            // CreateCutoutResult must have run first.
            if (refinementResultCutout is null)
            {
                throw new InvalidOperationException("cannot enable cutout editing as cutout doesnt exist");
            }
            // StopEdit reverses both this permission change and the DragFinished subscription, so
            // pair each call here with one StopEdit to keep a single drag handler attached.
            refinementResultCutout.Permissions = LayerPermission.Modify | LayerPermission.PropertyEdit;
            refinementResultCutout.DragFinished += SectionCutoutDragged;

            // Making the cutout the current layer also passes through
            // SelectionService_CurrentLayerChanged, which matches the cutout's Guid.
            selectionService.SelectLayer(refinementResultCutout);
        }

        public void StopEdit()
        {
            // Expects the cutout to exist; with no cutout this member access throws
            // NullReferenceException.
            refinementResultCutout.DragFinished -= SectionCutoutDragged;
            LockAnnotation(refinementResultCutout);
        }

        public void UpdateState(RefinementState newState)
        {
            latestState = newState;
            UpdateColorBasedOnState();
        }

        public void Destroy()
        {
            // Deletes both result layers through the layer manager; the section layer itself is
            // left untouched.
            RemoveOldLayerIfExisting(ref refinementResultFull);
            RemoveOldLayerIfExisting(ref refinementResultCutout);
        }

        public void ApplyRefinement()
        {
            // Only the Refined state is applied; every other state, including FailedOnCutout and
            // ManuallyAdjusting, throws here.
            if (latestState != RefinementState.Refined)
            {
                throw new InvalidOperationException("Cannot apply refinement result unless we are in the refined state.");
            }
            // The full result's stage position is mapped through the inverse of the section's
            // transform, then rotated by minus the stage rotation, giving its place in the
            // section's unrotated local frame.
            var currentTissuePosition = refinementResultFull.StagePosition.ToBaseType();
            var localPosition = new System.Windows.Point(currentTissuePosition.X.Value.Meters, currentTissuePosition.Y.Value.Meters);
            var transformMatrix = section.Transform;
            transformMatrix.Invert();
            localPosition = transformMatrix.Transform(localPosition);
            
            var rotation = section.StageRotation;
            var rotationMatrix = System.Windows.Media.Matrix.Identity;
            // Undoes the section's stage rotation; the same rotation is stored back as the new
            // origin's angle below.
            rotationMatrix.Rotate(-rotation.Degrees);
            localPosition = rotationMatrix.Transform(localPosition);
            
            // X and Y come from the back-mapped point in meters, while Z, AT and BT are taken
            // unchanged from the full result's origin.
            var newPosition = new Position(Length.FromMeters(localPosition.X), Length.FromMeters(localPosition.Y), refinementResultFull.Origin.Z, rotation, refinementResultFull.Origin.AT, refinementResultFull.Origin.BT);
            section.Origin = newPosition;
            // The stored rotation excludes the stage rotation: a full result rotated 30 degrees on
            // a section with a 10 degree stage rotation gives a section rotation of 20 degrees.
            section.Rotation = refinementResultFull.Rotation - rotation;
        }
        
        /// <summary>
        /// Null results are skipped by UpdateAnnotationColor, and a state with no case here leaves
        /// both colors as they were.
        /// </summary>
        private void UpdateColorBasedOnState()
        {
            switch (latestState)
            {
                case RefinementState.UnRefined:
                case RefinementState.FailedOnFull:
                    UpdateAnnotationColor(refinementResultFull, UnRefinedColor);
                    UpdateAnnotationColor(refinementResultCutout, UnRefinedColor);
                    break;
                case RefinementState.Refined:
                    UpdateAnnotationColor(refinementResultFull, RefinedColor);
                    UpdateAnnotationColor(refinementResultCutout, RefinedColor);
                    break;
                case RefinementState.ManuallyAdjusting:
                    UpdateAnnotationColor(refinementResultFull, ManuallyAdjustingColor);
                    UpdateAnnotationColor(refinementResultCutout, ManuallyAdjustingColor);
                    break;
                // The full refinement succeeded but the cutout match failed, so only the cutout
                // turns red.
                case RefinementState.FailedOnCutout:
                    UpdateAnnotationColor(refinementResultFull, RefinedColor);
                    UpdateAnnotationColor(refinementResultCutout, UnRefinedColor);
                    break;
                case RefinementState.MarkedForDeletion:
                    UpdateAnnotationColor(refinementResultFull, MarkedForDeletionColor);
                    UpdateAnnotationColor(refinementResultCutout, MarkedForDeletionColor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Takes the field by ref so it can clear it; if the layer manager no longer finds the
        /// layer, the field keeps its old reference.
        /// </summary>
        private void RemoveOldLayerIfExisting(ref IAnnotationLayer oldAnnotation)
        {
            if (oldAnnotation is not null)
            {
                var oldLayer = layersManagerService.FindLayer(oldAnnotation.Guid);
                if (oldLayer is not null)
                {
                    layersManagerService.DeleteLayer(oldLayer);
                    oldAnnotation = null;
                }
            }
        }

        /// <summary>
        /// Creates the shared preview group lazily on first use, so result layers from every
        /// handler sharing this workflow land in one group.
        /// </summary>
        private void CheckForRefinementDemoGroup()
        {
            if (workflow.ATSectionRefinementPreviewGroup is null)
            {
                workflow.ATSectionRefinementPreviewGroup = arrayTomoLayerCreationService.CreateSectionRefinementPreviewGroup();
            }
        }

        private IAnnotationLayer CreateRefinementResultAnnotationLayer(IRectanglePosition rectanglePosition, string name, bool crosshair)
        {
            CheckForRefinementDemoGroup();
            // Places the layer at the rectangle's X and Y with empty Z and angle, and passes the
            // rectangle's R as the layer rotation along with its width and height.
            var layer = layersManagerService.CreateAnnotationLayer(name,
                workflow.ATSectionRefinementPreviewGroup,
                new Position(rectanglePosition.X, rectanglePosition.Y, Length.Empty, Angle.Empty),
                rectanglePosition.R,
                rectanglePosition.W,
                rectanglePosition.H,
                annotationManager,
                true,
                false,
                crosshair,
                true);
            // Within this class only the Show methods make a result visible, and only
            // EnableCutoutEditing grants permissions.
            LockAnnotation(layer);
            layer.Visible = false;
            return layer;
        }

        private void UpdateAnnotationColor(IAnnotationLayer layer, Color newColor)
        {
            if (layer is not null)
            {
                layer.Color = newColor;
            }
        }

        private void SectionCutoutDragged(object sender, LayerDraggedEventArgs e)
        {
            // Converts the drag's X, Y and rotation deltas to base types and forwards them to
            // CutoutMoved listeners.
            CutoutMoved?.Invoke(this, new PhysicalOffset(e.XDelta.ToBaseType(), e.YDelta.ToBaseType(), e.RDelta.ToBaseType()));
        }

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            // A cleared selection raises nothing.
            if (selectionService.CurrentLayer is null)
            {
                return;
            }
            var currentLayerID = selectionService.CurrentLayer.Guid;
            // The null checks let the section match before either result has been created.
            if (currentLayerID == section.Guid || (refinementResultFull is not null && currentLayerID == refinementResultFull.Guid) || (refinementResultCutout is not null && currentLayerID == refinementResultCutout.Guid))
            {
                SelectedByUser?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LockAnnotation(IAnnotationLayer annotationLayer)
        {
            annotationLayer.Permissions = LayerPermission.None;
        }

        private void ToggleAnnotationVisibility(IAnnotationLayer annotationLayer, bool show)
        {
            // Showing or hiding a result that was never created does nothing.
            if (annotationLayer is null)
            {
                return;
            }
            annotationLayer.Visible = show;
        }
        
    }
}
