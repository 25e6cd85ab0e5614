/*
 * Runs the step of the array-tomography workflow where sections are assigned by hand: the user
 * draws the first section region in the viewer, then adds more sections either by picking a stage
 * point or by auto-placement that extrapolates from the positions of the last sections. Every
 * section is created through the layer creation service inside the current section group. The step
 * counts as completed once that group holds at least one layer. Selecting the step unlocks the
 * known sections, and leaving or completing it locks them again. Completing also publishes the
 * group's layers to the workflow as its found sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.Services;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Logging.LogHelper;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class ManualSectionCreationStep : ArrayTomoWorkflowStep
    {
        #region properties

        /// <summary>
        /// Each service property looks its service up in the locator on every access instead of
        /// storing it.
        /// </summary>
        private IViewerInteractionService viewerInteractionService
        {
            get
            {
                return MapsServices.GetService<IViewerInteractionService>();
            }
        }
        private ISelectionService selectionService
        {
            get
            {
                return MapsServices.GetService<ISelectionService>();
            }
        }
        private ILayersManagerService layersManagerService
        {
            get
            {
                return MapsServices.GetService<ILayersManagerService>();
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
        #endregion

        #region data binding properties

        private bool useRotationalExtrapolation;
        /// <summary>
        /// Gates the rotation branch of AutoPlaceSection; every assignment raises
        /// UseRotationalExtrapolationChanged through TriggerChange.
        /// </summary>
        public bool UseRotationalExtrapolation
        {
            get
            {
                return useRotationalExtrapolation;
            }

            set
            {
                useRotationalExtrapolation = value;
                TriggerChange(UseRotationalExtrapolationChanged);
            }
        }

        public event EventHandler UseRotationalExtrapolationChanged;

        private bool snapViewOnCreation;
        /// <summary>
        /// When true, AutoPlaceSection moves the view from the previous section to the newly
        /// created one.
        /// </summary>
        public bool SnapViewOnCreation
        {
            get
            {
                return snapViewOnCreation;
            }
            set
            {
                snapViewOnCreation = value;
                TriggerChange(SnapViewOnCreationChanged);
            }
        }

        public event EventHandler SnapViewOnCreationChanged;

        private bool sectionDefined;
        /// <summary>
        /// Mirrors whether the current section group has at least one layer; DetermineStepState
        /// keeps it in step with IsCompleted.
        /// </summary>
        public bool SectionDefined
        {
            get
            {
                return sectionDefined;
            }
            set
            {
                sectionDefined = value;
                TriggerChange(SectionDefinedChanged);
            }
        }

        public event EventHandler SectionDefinedChanged;
        #endregion

        /// <summary>
        /// The LayerRemoved subscription lets the step recompute its state when a section layer is
        /// deleted elsewhere.
        /// </summary>
        public ManualSectionCreationStep(IArrayTomoWorkflow workflow) : base("Assign Sections Manually", workflow)
        {
            layersManagerService.LayerRemoved += LayersManagerServiceOnLayerRemoved;
        }

        /// <summary>
        /// The step is shown only when the workflow's detection mode is Manual.
        /// </summary>
        public override bool SkipStep
        {
            get
            {
                return workflow.SectionDetectionMode != SectionDetectionMode.Manual;
            }
        }

        /// <summary>
        /// Completion depends solely on the first section existing, so deleting every section layer
        /// makes the step incomplete again.
        /// </summary>
        public override void DetermineStepState()
        {
            SectionDefined = IsFirstSectionCreated();
            IsCompleted = SectionDefined;
        }

        /// <summary>
        /// The base handler runs before the sections are unlocked so they can be edited while this
        /// step is active.
        /// </summary>
        protected override void OnStepSelected()
        {
            base.OnStepSelected();
            workflow.UnlockAllKnownSections();
        }

        protected override void OnStepLeft()
        {
            base.OnStepLeft();
            workflow.LockAllKnownSections();
        }

        /// <summary>
        /// Each layer of the current section group is cast with 'as' and added in group order,
        /// replacing the workflow's FoundSections list, and the sections are then locked.
        /// </summary>
        protected override void OnStepCompleted()
        {
            List<IAnnotationLayer> newPotentialSections = new List<IAnnotationLayer>();
            foreach (ILayer layer in arrayTomoLayerHelper.CurrentSectionGroup.Layers)
            {
                newPotentialSections.Add(layer as IAnnotationLayer);
            }
            workflow.FoundSections = newPotentialSections;
            workflow.LockAllKnownSections();
        }

        /// <summary>
        /// As an async void method, it has no caller that can observe its failures, so the catch
        /// block is where its errors surface.
        /// </summary>
        public async void DefineSectionRegion()
        {
            try
            {
                MessageDialog.Result dialogResult = MessageDialog.Result.Yes;
                // The warning appears only when a section already exists; with no section the
                // default Yes lets the region request go ahead without a prompt.
                if (IsFirstSectionCreated())
                {
                    dialogResult = dialogService.ShowMessage("Section Reset Warning", "Re-creating the section region will result in clearing all the sections previously found.\n\nAre you sure you wish to proceed?", MessageDialog.ButtonPreset.YesNo, MessageDialog.DialogIcon.Warning);
                }

                if (dialogResult == MessageDialog.Result.Yes)
                {
                    // The viewer supplies the dragged rectangle; its X and Y become the section
                    // centre, and its width, height and viewer rotation are passed on unchanged.
                    AreaSelectionDetails areaSelectionDetails = await viewerInteractionService.RequestRegionFromViewer();
                    ViewerDragData dragData = areaSelectionDetails.DragData;
                    // The reset runs after the region is obtained and before the ATLayerGroup null
                    // check, so that check sees the state left by the reset.
                    await workflow.ResetAllATData();
                    // Drag coordinates are read as meters here, while the later placement math
                    // works in micrometers.
                    Length x = new Length(dragData.X, Length.LengthUnit.Meters);
                    Length y = new Length(dragData.Y, Length.LengthUnit.Meters);

                    Position position = new Position(x, y);

                    // A sample array group is created only when the workflow has none, so
                    // CurrentSectionGroup has a group to return on the next line.
                    if (workflow.ATLayerGroup == null)
                    {
                        arrayTomoLayerCreationService.CreateNewSampleArrayGroup();
                    }

                    ILayerGroup currentSectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                    // Stage rotation falls back to 0 degrees when the stage position reports no R
                    // value.
                    arrayTomoLayerCreationService.CreateSectionLayer(currentSectionGroup, position, dragData.Width, dragData.Height, dragData.ViewerRotation, microscopeManager.CurrentStagePosition.R ?? Angle.FromDegrees(0), annotationManager);

                    // Recomputing the state here sets SectionDefined and IsCompleted now that the
                    // first section exists.
                    DetermineStepState();
                }
            }
            catch (Exception e)
            {
                ReportAndShowError("Error occurred trying to define section.", e);
            }
        }

        /// <summary>
        /// Starts an interactive placement: the viewer shows an outline of the first section's
        /// size, and StagePointSelectionComplete creates the section once the user picks a point.
        /// </summary>
        public void ManuallyPlaceSection()
        {
            try
            {
                //deselect the current layer
                selectionService.SelectLayer(null);

                // Removing the handler before adding it keeps exactly one subscription when this
                // method is called repeatedly before a point is picked.
                viewerInteractionService.StagePointSelectionComplete -= StagePointSelectionComplete;
                viewerInteractionService.StagePointSelectionComplete += StagePointSelectionComplete;

                ILayerGroup sectionLayerGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                // Layer selection stays off until the finally block of StagePointSelectionComplete
                // turns it back on.
                arrayTomoLayerHelper.SetLayerSelectionState(false);

                // The outline copies the size of the first layer in the group, which this code
                // reads as the section mapping layer.
                IAnnotationLayer sectionMappingLayer = sectionLayerGroup.Layers[0] as IAnnotationLayer;
                Length left = -sectionMappingLayer.Width / 2;
                Length right = sectionMappingLayer.Width / 2;
                Length top = sectionMappingLayer.Height / 2;
                Length bottom = -sectionMappingLayer.Height / 2;
                // The outline is a closed rectangle centred on zero, with the fifth point
                // repeating the first; for a 100 x 50 µm section the corners are (-50,25),
                // (50,25), (50,-25) and (-50,-25).
                List<Position> stagePoints = new List<Position>();
                stagePoints.Add(new Position(left, top)); //left top
                stagePoints.Add(new Position(right, top)); //right top
                stagePoints.Add(new Position(right, bottom)); //right bottom
                stagePoints.Add(new Position(left, bottom)); //left bottom
                stagePoints.Add(new Position(left, top)); //left top
                viewerInteractionService.RequestStagePoint(new StagePointGraphic(stagePoints, false));
            }
            catch (Exception e)
            {
                ReportAndShowError("Error occurred trying to manually place section.", e);
            }
        }

        /// <summary>
        /// Creates the next section by extrapolating from the last sections in the group. With two
        /// or more sections it shifts the last section's origin by the step between the last two.
        /// With three or more it falls back to a small fixed offset when that step looks like an
        /// outlier. With one section it uses the small offset directly.
        /// </summary>
        public void AutoPlaceSection()
        {
            try
            {
                IAnnotationLayer latestSection = GetLatestSection();
                if (latestSection != null)
                {
                    ILayerGroup sectionLayerGroup=arrayTomoLayerHelper.CurrentSectionGroup;
                    if (sectionLayerGroup != null)
                    {
                        //default location and size - used only if there is no section mapping layer
                        Position newSectionPosition = new Position(new Length(0, Length.LengthUnit.Micrometers), new Length(0, Length.LengthUnit.Micrometers));
                        Angle newSectionApparentRotation = new Angle(0, Angle.AngleUnit.Degrees);
                        Length newSectionWidth = new Length(100, Length.LengthUnit.Micrometers);
                        Length newSectionHeight = new Length(50, Length.LengthUnit.Micrometers);

                        // the tranform on the layer that will be carried over
                        IAnnotationLayer layerForTransform = null;
                        // Identity stays in effect only when the group has no layers; otherwise
                        // the last layer's transform is copied onto the new section.
                        Matrix transform = Matrix.Identity;

                        // With layers present, the new section starts from the last layer's
                        // origin, rotation and size, and the defaults above are replaced.
                        if (sectionLayerGroup.Layers.Count> 0)
                        {
                            #region New Section Auto-Placement

                            // Get the last layer from the section group, this will be used to calculate the position
                            layerForTransform = sectionLayerGroup.Layers.Last() as IAnnotationLayer;
                            if (layerForTransform == null)
                            {
                                throw new Exception("Invalid layer type in the Section group.");
                            }
                            transform = layerForTransform.Transform;

                            //start the new section off where the last one ended
                            newSectionPosition = layerForTransform.Origin;
                            // Kept separately because the outlier branch restores the apparent
                            // rotation to this value.
                            Angle rotation = layerForTransform.Rotation;
                            newSectionApparentRotation = rotation;

                            //carry over the size of the section that will be carried for the new section
                            newSectionWidth = layerForTransform.Width;
                            // The new section inherits the last section's size, so an auto-placed
                            // section matches the section it follows.
                            newSectionHeight = layerForTransform.Height;

                            // Calculate where the last section moved due to the stage move and then move the last section to that same location.
                            // This mostly corrects for the stage height and X&Y backlash (our stage coordinates don't account for those three.)
                            if (sectionLayerGroup.Layers.Count > 1)
                            {
                                //calculate the new location for the last section (while the new section will use the last section's location and size, there is no guarantee the section was correctly placed.)
                                IAnnotationLayer previousLayer = sectionLayerGroup.Layers[sectionLayerGroup.Layers.Count - 2] as IAnnotationLayer;
                                if (previousLayer == null)
                                {
                                    throw new Exception("Invalid layer type in the Secction group.");
                                }
                                // Linear extrapolation: previous origin (100,0) and last origin
                                // (300,0) give dx = 200, so the new section lands at (500,0).
                                Length? dx = newSectionPosition.X - previousLayer.Origin.X;
                                Length? dy = newSectionPosition.Y - previousLayer.Origin.Y;
                                // The rotation step between the last two sections; it is positive
                                // or negative depending on which way they turned.
                                Angle deltaRotation = rotation - previousLayer.Rotation;

                                // ATM-1049
                                // The previous angle always rotates CW which is not really correct since we could wind up way off when angle delta is negative
                                // In fact if the angle delta is negative, we need to rotate the previous angle CCW, the opposite direction.
                                double epsilon = 0.000000000000001;
                                // The rotation branch runs only when the option is on and the
                                // rotation step is not effectively zero, since a zero step would
                                // leave the intersection lines parallel.
                                if (UseRotationalExtrapolation && (deltaRotation.Degrees >= epsilon || deltaRotation.Degrees <= -epsilon))
                                {
                                    // Adds the rotation step again, so rotations of 10 then 12
                                    // degrees give 14 degrees for the new section.
                                    newSectionApparentRotation = rotation + deltaRotation;
                                    #region Rotatinal difference between the last and new section caused movement - Auto-Place section

                                    // compute the lines that will define the intersection of the sections as they rotate
                                    Point p1 = new Point();
                                    Point p2 = new Point();

                                    Point p3 = new Point();
                                    Point p4 = new Point();

                                    // The first two layers of the group decide the axis along
                                    // which sections are laid out: an X gap larger than the Y gap
                                    // means a horizontal row.
                                    IAnnotationLayer topLayer = sectionLayerGroup.Layers[1] as IAnnotationLayer;
                                    IAnnotationLayer bottomLayer = sectionLayerGroup.Layers[0] as IAnnotationLayer;

                                    // For a horizontal row, each segment runs through its
                                    // section's origin along the section height; otherwise it runs
                                    // along the section width.
                                    if (Math.Abs(topLayer.Origin.X.Value.Micrometers - bottomLayer.Origin.X.Value.Micrometers) > Math.Abs(topLayer.Origin.Y.Value.Micrometers - bottomLayer.Origin.Y.Value.Micrometers))
                                    {
                                        p1 = new Point(previousLayer.Origin.X.Value.Micrometers, previousLayer.Origin.Y.Value.Micrometers - newSectionHeight.Micrometers / 2);
                                        p2 = new Point(previousLayer.Origin.X.Value.Micrometers, previousLayer.Origin.Y.Value.Micrometers + newSectionHeight.Micrometers / 2);

                                        p3 = new Point(newSectionPosition.X.Value.Micrometers, newSectionPosition.Y.Value.Micrometers - newSectionHeight.Micrometers / 2);
                                        p4 = new Point(newSectionPosition.X.Value.Micrometers, newSectionPosition.Y.Value.Micrometers + newSectionHeight.Micrometers / 2);
                                    }
                                    else
                                    {
                                        p1 = new Point(previousLayer.Origin.X.Value.Micrometers - newSectionWidth.Micrometers / 2, previousLayer.Origin.Y.Value.Micrometers);
                                        p2 = new Point(previousLayer.Origin.X.Value.Micrometers + newSectionWidth.Micrometers / 2, previousLayer.Origin.Y.Value.Micrometers);

                                        p3 = new Point(newSectionPosition.X.Value.Micrometers - newSectionWidth.Micrometers / 2, newSectionPosition.Y.Value.Micrometers);
                                        p4 = new Point(newSectionPosition.X.Value.Micrometers + newSectionWidth.Micrometers / 2, newSectionPosition.Y.Value.Micrometers);
                                    }

                                    // Each segment is rotated about its own section origin by that
                                    // section's rotation, so the segments follow the sections'
                                    // sides as placed.
                                    Matrix m = new Matrix();
                                    m.RotateAt(previousLayer.Rotation.Degrees, previousLayer.Origin.X.Value.Micrometers, previousLayer.Origin.Y.Value.Micrometers);
                                    p1 = m.Transform(p1);
                                    p2 = m.Transform(p2);

                                    m = new Matrix();
                                    m.RotateAt(layerForTransform.Rotation.Degrees, newSectionPosition.X.Value.Micrometers, newSectionPosition.Y.Value.Micrometers);
                                    p3 = m.Transform(p3);
                                    p4 = m.Transform(p4);

                                    // The point where the two rotated lines cross serves as the
                                    // pivot that the run of sections turns about.
                                    Point intersectionPoint = FindIntersectionOf2Lines(p1, p2, p3, p4);

                                    // find how much to rotate the new section center to cause it to rotate the same distance as the previous section
                                    double x = newSectionPosition.X.Value.Micrometers;
                                    double y = newSectionPosition.Y.Value.Micrometers;
                                    m = new Matrix();
                                    // Rotating the last origin about the pivot by the rotation
                                    // step gives the displacement that replaces the straight-line
                                    // dx and dy.
                                    m.RotateAt(deltaRotation.Degrees, intersectionPoint.X, intersectionPoint.Y);
                                    Point newLocation = new Point(x, y);
                                    newLocation = m.Transform(newLocation);

                                    // Converting to Length keeps dx and dy in the same units as
                                    // the non-rotational branch, so the code below handles both
                                    // cases alike.
                                    dx = new Length(newLocation.X, Length.LengthUnit.Micrometers) - new Length(x, Length.LengthUnit.Micrometers);
                                    dy = new Length(newLocation.Y, Length.LengthUnit.Micrometers) - new Length(y, Length.LengthUnit.Micrometers);

                                    #endregion
                                }

                                // With three or more sections, the proposed step is compared
                                // against the earlier gap between the third-last and second-last
                                // sections.
                                if (sectionLayerGroup.Layers.Count > 2)
                                {
                                    //also if we have three in the group, compare the last section with the third section to see if there was an 'outlier'
                                    IAnnotationLayer thirdLayer = sectionLayerGroup.Layers[sectionLayerGroup.Layers.Count - 3] as IAnnotationLayer;
                                    if (thirdLayer == null)
                                    {
                                        throw new Exception("Invalid layer type in the Section group.");
                                    }
                                    // Gaps are measured along both axes, and only the larger one,
                                    // the layout direction, is checked below.
                                    double deltaX = Math.Abs(previousLayer.Origin.X.Value.Micrometers - thirdLayer.Origin.X.Value.Micrometers);
                                    double deltaY = Math.Abs(previousLayer.Origin.Y.Value.Micrometers - thirdLayer.Origin.Y.Value.Micrometers);

                                    double outlierFactor = 3; //if the comparison is >3 times, we probably found an outlier - let's not over shift the next section as that is probably errant
                                    bool outlier = false;
                                    // Example: a third-last to second-last gap of 100 µm in X and
                                    // a proposed dx of 400 µm exceed 3 x 100, so the step counts
                                    // as an outlier.
                                    if (deltaX > deltaY)
                                    {
                                        outlier = Math.Abs(dx.Value.Micrometers) > deltaX * outlierFactor;
                                    }
                                    else
                                    {
                                        outlier = Math.Abs(dy.Value.Micrometers) > deltaY * outlierFactor;
                                    }

                                    // For an outlier the extrapolated shift and rotation are
                                    // dropped: the section gets the small offset and keeps the
                                    // last section's rotation.
                                    if (outlier)
                                    {
                                        newSectionPosition = ApplySmallXYOffset(newSectionPosition, newSectionWidth, newSectionHeight);
                                        newSectionApparentRotation = rotation;
                                    }
                                    else
                                    {
                                        //found the dx,dy and rotation delta - use those to shift the next section (we are manually positioning the next stage - because of backlash and stage hiegh correction)
                                        newSectionPosition = new Position(newSectionPosition.X + dx, newSectionPosition.Y + dy, newSectionPosition.Z, newSectionPosition.R, newSectionPosition.AT, newSectionPosition.BT);    
                                    }
                                }
                                else
                                {
                                    //found the dx,dy and rotation delta - use those to shift the next section (we are manually positioning the next stage - because of backlash and stage hiegh correction)
                                    newSectionPosition = new Position(newSectionPosition.X + dx, newSectionPosition.Y + dy, newSectionPosition.Z, newSectionPosition.R, newSectionPosition.AT, newSectionPosition.BT);  
                                }
                            }
                            else
                            {
                                // With exactly one section there is no step to extrapolate, so the
                                // small fixed offset is used.
                                newSectionPosition = ApplySmallXYOffset(newSectionPosition, newSectionWidth, newSectionHeight);
                            }

                            #endregion
                        }
                        else
                        {
                            // This branch uses the default 100 x 50 µm size at zero position,
                            // since the group has no layer to copy from.
                            newSectionPosition = ApplySmallXYOffset(newSectionPosition, newSectionWidth, newSectionHeight);
                        }

                        // The apparent rotation is passed through MathHelper.NormalizeAngleTo360,
                        // since adding the rotation step can push the angle past a full turn.
                        newSectionApparentRotation = MathHelper.NormalizeAngleTo360(newSectionApparentRotation);

                        //after we determined the new offset of the location to create the new section,
                        //create the new section
                        IAnnotationLayer newLayer = arrayTomoLayerCreationService.CreateSectionLayer(sectionLayerGroup, newSectionPosition, newSectionWidth, newSectionHeight, newSectionApparentRotation, Angle.FromDegrees(0), annotationManager);

                        //all sections in the group have the same transform (2D), when they were defined,
                        //they were placed at a Z and some rotation, so we will take that transform and move the new
                        //section somewhere KNOWN
                        newLayer.ApplyTransform(transform, "ArrayTomo");

                        // The view moves from the section created just before this one, found by
                        // index in the group, to the new section.
                        if (SnapViewOnCreation)
                        {
                            IAnnotationLayer previousLayer = sectionLayerGroup.Layers[sectionLayerGroup.Layers.IndexOf(newLayer) - 1] as IAnnotationLayer;
                            arrayTomoLayerHelper.MoveViewToSection(previousLayer, newLayer, false);
                        }

                        // The workflow re-evaluates its found sections and this step's state after
                        // each creation, so both reflect the new layer.
                        workflow.CheckForFoundSections();

                        DetermineStepState();
                    }
                    else
                    {
                        throw new Exception("Missing Section Group. Cannot create a section.");
                    }
                }
            }
            catch (Exception e)
            {
                ReportAndShowError("Error occurred trying to automatically place section.", e);
            }
        }

        /// <summary>
        /// State is recomputed only while this step is current; other steps handle their own state.
        /// </summary>
        private void LayersManagerServiceOnLayerRemoved(object sender, LayerEventArgs layerEventArgs)
        {
            if (IsCurrentStep)
            {
                DetermineStepState();
            }
        }

        /// <summary>
        /// Returns the last layer of the current section group, or null when the workflow has no
        /// ATLayerGroup, in which case AutoPlaceSection creates nothing.
        /// </summary>
        private IAnnotationLayer GetLatestSection()
        {
            if (workflow.ATLayerGroup != null)
            {
                ILayerGroup sectionLayerGroup=arrayTomoLayerHelper.CurrentSectionGroup;
                int count = sectionLayerGroup.Layers.Count;
                return sectionLayerGroup.Layers[count - 1] as IAnnotationLayer;
            }
            return null;
        }

        /// <summary>
        /// True only when the workflow has an ATLayerGroup and its current section group exists and
        /// holds at least one layer.
        /// </summary>
        private bool IsFirstSectionCreated()
        {
            if (workflow.ATLayerGroup != null)
            {
                ILayerGroup sectionLayerGroup=arrayTomoLayerHelper.CurrentSectionGroup;
                if (sectionLayerGroup !=null &&  sectionLayerGroup.Layers.Count >= 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes each line as A·x + B·y = C and solves the pair with Cramer's rule; for example,
        /// the line through (0,0) and (0,2) meets the line through (-1,1) and (1,1) at (0,1), with
        /// det = -4.
        /// </summary>
        private Point FindIntersectionOf2Lines(Point line1p1, Point line1p2, Point line2p1, Point line2p2)
        {
            // use vector math to find the intersect of lines
            // formulas derived for line intersect vector math from here:
            // http://en.wikipedia.org/wiki/Line-line_intersection

            double leftA = line1p2.Y - line1p1.Y;
            // B is the reversed X difference, so A, B and C describe the line through both points.
            double leftB = line1p1.X - line1p2.X;
            double leftC = leftA * line1p1.X + leftB * line1p1.Y;

            double rightA = line2p2.Y - line2p1.Y;
            double rightB = line2p1.X - line2p2.X;
            double rightC = rightA * line2p1.X + rightB * line2p1.Y;

            // The determinant is zero for parallel lines.
            double det = leftA * rightB - rightA * leftB;
            double x = (rightB * leftC - leftB * rightC) / det;
            double y = (leftA * rightC - rightA * leftC) / det;

            return new Point(x, y);
        }

        /// <summary>
        /// Shifts the position by 10% of the section size, adding to X and subtracting from Y: a
        /// 100 x 50 µm section moves by +10 µm in X and -5 µm in Y; Z, R, AT and BT are copied
        /// over.
        /// </summary>
        private Position ApplySmallXYOffset(Position position,Length width,Length height)
        {
            double shiftPercent = 0.1; // 10% - arbitrary small value since by now we've found at least two section and found the outlier, we need to be close as possible

            // try placing the section left of center by about shiftPercent
            Length? newSectionPositionX = position.X + (width * shiftPercent);
            // Y uses the height and X uses the width, so the offset scales with each dimension of
            // the section.
            Length? newSectionPositionY = position.Y - (height * shiftPercent);

            return new Position(newSectionPositionX, newSectionPositionY, position.Z, position.R, position.AT, position.BT);
        }

        /// <summary>
        /// Handles the point picked after ManuallyPlaceSection and creates one section there with
        /// the size of the first section.
        /// </summary>
        private void StagePointSelectionComplete(object sender, ViewerStagePositionEventArgs args)
        {
            try
            {
                ILayerGroup sectionLayerGroup=arrayTomoLayerHelper.CurrentSectionGroup;

                // Stage rotation is used only when the stage can rotate; otherwise 0 degrees is
                // passed.
                Angle stageRotation = microscopeManager.CanRotateStage ? microscopeManager.CurrentStagePosition.R.Value : Angle.FromDegrees(0);

                // The first layer in the group supplies the width and height of each manually
                // placed section.
                IAnnotationLayer firstSection = sectionLayerGroup.Layers[0] as IAnnotationLayer;
                arrayTomoLayerCreationService.CreateSectionLayer(sectionLayerGroup, args.StagePositon, firstSection.Width, firstSection.Height, args.ViewerRotation, stageRotation, annotationManager);

                workflow.CheckForFoundSections();
                workflow.UnlockAllKnownSections();
            }
            catch (Exception e)
            {
                string message = "Error occurred trying to add a new section. Message: " + e.Message;
                dialogService.ShowUnexpectedError(message, e, true);
                LogHelper.WriteException(message, "ManualSectionCreationStep", e);
            }
            finally
            {
                // Whether creation succeeded or failed, layer selection is restored and the
                // handler detaches, so each point request creates at most one section.
                arrayTomoLayerHelper.SetLayerSelectionState(true);
                viewerInteractionService.StagePointSelectionComplete -= StagePointSelectionComplete;
            }
        }
    }
}
