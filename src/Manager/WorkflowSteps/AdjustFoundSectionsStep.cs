/*
 * A manual workflow step that lets the user add sections by picking a stage point in the viewer.
 * AddSection subscribes a handler, turns off layer selection and asks the viewer for a point,
 * drawing a rectangle the size of the current section group's first layer. When the point arrives,
 * the handler creates a section layer there, re-checks found sections, unlocks them and raises
 * FoundSectionCountChanged. In its finally block it restores selection and unsubscribes. Entering
 * the step unlocks the known sections, while leaving or completing it resets the viewer tool and
 * locks them again.
 */
using System;
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Common.Services;
using Maps.Logging.LogHelper;
using Maps.Common.PluginHelpers;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class AdjustFoundSectionsStep
        : ArrayTomoWorkflowStep
    {
        #region Members
        #region Services

        /// <summary>
        /// Each of these properties calls GetService on every access instead of storing a
        /// reference.
        /// </summary>
        private IViewerInteractionService viewerInteractionService
        {
            get
            {
                return MapsServices.GetService<IViewerInteractionService>();
            }
        }

        private ILayersManagerService layersManagerService
        {
            get
            {
                return MapsServices.GetService<ILayersManagerService>();
            }
        }

        private ISelectionService selectionService
        {
            get
            {
                return MapsServices.GetService<ISelectionService>();
            }
        }

        private IAnnotationManager annotationManager
        {
            get
            {
                return ATServices.GetService<IAnnotationManager>();
            }
        }

        private IMicroscopeManager microscopeManager
        {
            get
            {
                return ATServices.GetService<IMicroscopeManager>();
            }
        }

        private IArrayTomoLayerCreationService arrayTomoLayerCreationService
        {
            get
            {
                return ATServices.GetService<IArrayTomoLayerCreationService>();
            }
        }

        #endregion   // Services
        #endregion  // Members

        #region Constructor(s)

        // ------------------------------------------------------------------
        public AdjustFoundSectionsStep(IArrayTomoWorkflow workflow)
            : base("Add/Remove Sections", workflow)
        {
            // Any layer added or removed triggers CheckSectionCount, which does nothing unless
            // this step is the current one.
            layersManagerService.LayerRemoved += (sender, args) => CheckSectionCount();
            layersManagerService.LayerAdded += (sender, args) => CheckSectionCount();
            // The step counts as complete from the start, so adding or removing sections is
            // optional.
            IsCompleted = true;
        }

        #endregion  // Constructor(s)

        #region Properties

        /// <summary>
        /// Read live from the workflow, so the value reflects the latest CheckForFoundSections
        /// call.
        /// </summary>
        public int FoundSectionCount
        {
            get
            {
                return workflow.FoundSections.Count;
            }
        }

        public event EventHandler FoundSectionCountChanged;

        public override bool SkipStep
        {
            get
            {
                // Every detection mode other than Manual skips this step.
                if (workflow.SectionDetectionMode != SectionDetectionMode.Manual)
                    return true;
                else
                    return false;
            }
        }

        #endregion  // Properties

        #region Methods
        protected override void OnStepLeft()
        {
            base.OnStepLeft();
            ResetUserTool();

            // Pairs with the unlock in OnStepSelected, so sections can only be edited while this
            // step is active.
            workflow.LockAllKnownSections();
        }

        protected override void OnStepCompleted()
        {
            base.OnStepCompleted();
            ResetUserTool();
            workflow.LockAllKnownSections();
        }

        public override void DetermineStepState()
        {
            base.DetermineStepState();

            // The event is raised here unconditionally; CheckSectionCount raises it a second time
            // only when this is the current step.
            TriggerChange(FoundSectionCountChanged);
            CheckSectionCount();

            // if we have a found section, we want to select it so we don't inadverdently make any changes 
            // to the wrong (not found) sections
            if (workflow.FoundSections.Count > 0)
                selectionService.SelectLayer(workflow.FoundSections[0]);
        }

        protected override void OnStepSelected()
        {
            base.OnStepSelected();

            workflow.UnlockAllKnownSections();
        }

        public void AddSection()
        {
            try
            {
                // Removing before adding keeps at most one subscription, so calling AddSection
                // twice before a point is picked still runs the handler once.
                viewerInteractionService.StagePointSelectionComplete -= StagePointSelectionComplete;
                viewerInteractionService.StagePointSelectionComplete += StagePointSelectionComplete;
                // Layer selection stays off while the user picks a point; the handler's finally
                // block turns it back on.
                arrayTomoLayerHelper.SetLayerSelectionState(false);

                // The cast yields null if the first layer is not an IAnnotationLayer, and the
                // resulting exception is caught below and reported.
                IAnnotationLayer layer = arrayTomoLayerHelper.CurrentSectionGroup.Layers[0] as IAnnotationLayer;
                // The outline is centred on (0,0): width 4 and height 2 give corners (-2,1),
                // (2,1), (2,-1) and (-2,-1).
                var left = -layer.Width / 2;
                var right = layer.Width / 2;
                var top = layer.Height / 2;
                var bottom = -layer.Height / 2;

                // closed outline: the first corner is repeated at the end
                List<Position> positions = new List<Position>
                {
                    new Position(left, top),
                    new Position(right, top),
                    new Position(right, bottom),
                    new Position(left, bottom),
                    new Position(left, top)
                };

                // make the request
                viewerInteractionService.RequestStagePoint(new StagePointGraphic(positions, false));
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to add a section.", ex);
            }
        }

        private void StagePointSelectionComplete(object sender, ViewerStagePositionEventArgs args)
        {
            try
            {
                // Re-read when the point arrives, so the section goes into whichever group is
                // current at that moment.
                var sectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                // use the stage rotation, or 0 if the stage can't rotate
                Angle rotation = (microscopeManager.CanRotateStage) ? microscopeManager.CurrentStagePosition.R.Value : Angle.FromDegrees(0);

                IAnnotationLayer layer = sectionGroup.Layers[0] as IAnnotationLayer;

                // The new section takes its size from the group's first layer and uses both the
                // viewer rotation and the stage rotation.
                arrayTomoLayerCreationService.CreateSectionLayer(sectionGroup,
                                                        args.StagePositon,
                                                        layer.Width,
                                                        layer.Height,
                                                        args.ViewerRotation,
                                                        rotation,
                                                        annotationManager);

                // Found sections are re-evaluated before the event fires, so listeners read the
                // updated FoundSectionCount.
                workflow.CheckForFoundSections();
                workflow.UnlockAllKnownSections();

                TriggerChange(FoundSectionCountChanged);
            }
            catch (Exception ex)
            {
                // The exception message is appended to the text, which is both shown to the user
                // and written to the log.
                string message = "Error occurred trying to add a new section. Message: " + ex.Message;
                dialogService.ShowUnexpectedError(message, ex, true);
                LogHelper.WriteException(message, nameof(AdjustFoundSectionsStep), ex);
            }
            finally
            {
                // Runs on success and failure alike, so selection is always restored and the
                // handler removed, making each AddSection request one-shot.
                arrayTomoLayerHelper.SetLayerSelectionState(true);
                viewerInteractionService.StagePointSelectionComplete -= StagePointSelectionComplete;
            }
        }

        private void ResetUserTool()
        {
            viewerInteractionService.RequestResetToDefaultControl();
        }

        private void CheckSectionCount()
        {
            // Guards against layer events that arrive while another step is active.
            if (IsCurrentStep)
            {
                workflow.CheckForFoundSections();

                // The null check skips raising the event when nothing is subscribed.
                if (FoundSectionCountChanged != null)
                    FoundSectionCountChanged(this, EventArgs.Empty);
            }
        }

        #endregion  // Methods
    }
}
