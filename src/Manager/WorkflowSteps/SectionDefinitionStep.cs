using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Common.Extensions;
using Maps.Common.OpenCV;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using static Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogService;
using IVisibleLayer = Maps.Plugins.Interfaces.IVisibleLayer;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    /// <summary>
    /// Workflow step that defines the section pattern image and finds the sections, either by
    /// matching the pattern image against the selected search images or by placing them manually.
    /// </summary>
    /// <seealso cref="ArrayTomoWorkflowStep" />
    public sealed class SectionDefinitionStep : ArrayTomoWorkflowStep, IDisposable
    {
        private readonly IViewerInteractionService viewerInteractionService;
        private readonly IArrayTomoLayerCreationService arrayTomoLayerCreationService;
        private readonly IMicroscopeManager microscopeManager;
        private readonly IAnnotationManager annotationManager;
        private readonly ISelectionService selectionService;
        private readonly IImageProcessingService imageProcessingService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IApplicationHotKeysService appHotKeysService;
        private readonly IDispatcherService dispatcherService;

        /// <summary>
        /// Both dimensions must be set. Manual placement and the S hot key depend on this.
        /// </summary>
        private bool sectionTemplateSizeKnown
        {
            get
            {
                return sectionTemplateWidth != Length.Empty && sectionTemplateHeight != Length.Empty;
            }
        }

        /// <summary>
        /// While set, the S hot key is ignored so that placement cannot start during template
        /// definition.
        /// </summary>
        private bool definingSectionTemplate;

        private Position sectionTemplatePosition;
        private Length sectionTemplateWidth;
        private Length sectionTemplateHeight;

        private CancellationTokenSource stopSectionFinderTokenSource;

        private Timer updateSearchLayersDebounceTimer;

        /// <summary>
        /// Indicates whether the hot key for placing sections is currently held down.
        /// </summary>
        public bool HotKeyPressing;

        /// <summary>
        /// Gets or sets the pattern image used to search for sections.
        /// </summary>
        /// <value>The section pattern image.</value>
        public ATPatternImage SectionTemplateImage
        {
            get { return workflow.OverviewPatternImage; }
            set
            {
                // The pattern image lives on the workflow, so it persists beyond this step
                // instance.
                workflow.OverviewPatternImage = value;
                TriggerChange(SectionTemplateImageChanged);
            }
        }

        /// <summary>
        /// Event executed when the section pattern image is changed.
        /// </summary>
        public event EventHandler SectionTemplateImageChanged;

        private bool snapViewOnCreation;

        /// <summary>
        /// Gets or sets a bool determining if the viewer will automatically snap to chosen area for the sectino after one has been created.
        /// </summary>
        /// <value>A bool indicating whether or not to snap the viewer.</value>
        public bool SnapViewOnCreation
        {
            get { return snapViewOnCreation; }
            set
            {
                snapViewOnCreation = value;
                TriggerChange(SnapViewOnCreationChanged);
            }
        }

        /// <summary>
        /// Event executed when the snap smart view property is changed.
        /// </summary>
        public event EventHandler SnapViewOnCreationChanged;

        private string progressText;

        /// <summary>
        /// The progress update text name
        /// </summary>
        public string ProgressText
        {
            get { return progressText; }
            set
            {
                progressText = value;
                TriggerChange(ProgressTextChanged);
            }
        }

        /// <summary>
        /// Event executed when the progress text changes.
        /// </summary>
        public event EventHandler ProgressTextChanged;

        private int progress;

        /// <summary>
        /// A property indicating the progress of the Section Finder.
        /// It is a value ranging from 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                TriggerChange(ProgressChanged);
            }
        }

        /// <summary>
        /// Event executed when the progress is changed.
        /// </summary>
        public event EventHandler ProgressChanged;

        private bool runningSectionFinder;

        /// <summary>
        /// Gets a list of the avaliable ITileLayers in the layer manager, filtered by only the
        /// tilesets that have acquired tiles.
        /// </summary>
        /// <value>The tile set layers.</value>
        public List<SearchImage> AvailableImages { get; private set; }

        /// <summary>
        /// Indicates whether or not the Section Finder is executing.
        /// </summary>
        /// <value>A bool indicating if the Section Finder is running.</value>
        public bool RunningSectionFinder
        {
            get { return runningSectionFinder; }
            set
            {
                runningSectionFinder = value;
                TriggerChange(RunningChanged);
            }
        }

        /// <summary>
        /// Event executed when the available images change.
        /// </summary>
        public event EventHandler AvailableImagesChanged;

        /// <summary>
        /// Event executed when the running property is changed.
        /// </summary>
        public event EventHandler RunningChanged;

        private double searchThreshold;

        /// <summary>
        /// Gets or sets the search threshold for when OpenCV is determinine if it has found a match.
        /// </summary>
        /// <value>
        /// The search threshold for OpenCV matching in a range of 0.0 (0%) to 1.0 (100%)
        /// </value>
        public double SearchThreshold
        {
            get
            {
                return searchThreshold;
            }
            set
            {
                searchThreshold = value;
                TriggerChange(SearchThresholdChanged);
            }
        }

        /// <summary>
        /// Event executed when the SearchThreshold is changed.
        /// </summary>
        public event EventHandler SearchThresholdChanged;

        private int foundSectionsLimit;

        /// <summary>
        /// Gets or sets the SearchCountLimit - the limit to which OpenCV will stop searching and return results.
        /// </summary>
        /// <value>
        /// The maximum number of sections to find.
        /// </value>
        public int FoundSectionsLimit
        {
            get
            {
                return foundSectionsLimit;
            }
            set
            {
                foundSectionsLimit = value;
                TriggerChange(FoundSectionsLimitChanged);
            }
        }

        /// <summary>
        /// Event executed when the FoundSectionsLimit is changed.
        /// </summary>
        public event EventHandler FoundSectionsLimitChanged;

        /// <summary>
        /// Event executed when the hot key pressing state changes.
        /// </summary>
        public event EventHandler HotKeyPressChanged;

        /// <summary>
        /// Opened by CancelSearch. It is closed by RunSectionFinder once it sees the cancellation.
        /// </summary>
        private IProgressDialogViewModel<IProgressContentViewModel> stoppingSearchDialog;


        /// <summary>
        /// Creates a new instance of the workflow step.
        /// </summary>
        public SectionDefinitionStep(
            IArrayTomoWorkflow workflow,
            IViewerInteractionService viewerInteractionService,
            IArrayTomoLayerCreationService arrayTomoLayerCreationService,
            IMicroscopeManager microscopeManager,
            IAnnotationManager annotationManager,
            ISelectionService selectionService,
            IImageProcessingService imageProcessingService,
            ILayersManagerService layersManagerService,
            IArrayTomoLayerHelper arrayTomoLayerHelper,
            IApplicationHotKeysService applicationHotkeysService,
            IDispatcherService dispatcherService,
            IDialogService dialogService,
            IDialogFactoryService dialogFactoryService,
            IArrayTomoCleanUpService arrayTomoCleanUpService,
            IATLoggingService loggingService) :
            base("Section Definition", workflow, arrayTomoLayerHelper, dialogService, dialogFactoryService, arrayTomoCleanUpService, loggingService)
        {
            this.viewerInteractionService = viewerInteractionService;
            this.arrayTomoLayerCreationService = arrayTomoLayerCreationService;
            this.microscopeManager = microscopeManager;
            this.annotationManager = annotationManager;
            this.selectionService = selectionService;
            this.imageProcessingService = imageProcessingService;
            this.layersManagerService = layersManagerService;
            this.appHotKeysService = applicationHotkeysService;
            this.dispatcherService = dispatcherService;

            base.IsCompleted = false;

            this.layersManagerService.LayerAdded += LayersChanged;
            this.layersManagerService.LayerRemoved += LayersChanged;
            this.layersManagerService.LayerRemoved += LayerRemoved;
            this.layersManagerService.LayerMoved += LayersChanged;
            // Debounce: layer events within 500 ms collapse into one rebuild. AutoReset false
            // makes each start fire only once.
            this.updateSearchLayersDebounceTimer = new Timer { AutoReset = false, Interval = 500 };
            this.updateSearchLayersDebounceTimer.Elapsed += UpdateSearchLayersDebounceTimer_Elapsed;

            // Acquisition changes matter because a tile layer is offered only once it has acquired
            // tiles.
            this.layersManagerService.TileLayerAcquiredChanged += LayersChanged;

            AvailableImages = new List<SearchImage>();
            // Defaults are a 0.6 match threshold and at most 300 found sections.
            SearchThreshold = 0.6;
            FoundSectionsLimit = 300;
        }

        private void UpdateSearchLayersDebounceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer fires on a thread-pool thread, so the rebuild is marshalled to the
            // dispatcher.
            this.dispatcherService.Invoke(this.UpdateSearchLayers);
        }

        /// <summary>
        /// Determine state should be responsible for figuring out what our step state should be
        /// based on data that already exists in the workflow. As an example we may have already
        /// done this step but stopped the workflow, so we can figure out
        /// what our state should be if all of the required data needed for this step is provided.
        /// If we didn't have that data this step would not be completed.
        /// </summary>
        public override void DetermineStepState()
        {
            base.DetermineStepState();

            UpdateSearchLayers();

            //Determine the dimension of the section template based on the first section layer.
            if (!sectionTemplateSizeKnown && arrayTomoLayerHelper.CurrentSectionGroup != null &&
                arrayTomoLayerHelper.CurrentSectionGroup.Layers.Count > 0)
            {
                var layer = arrayTomoLayerHelper.CurrentSectionGroup.Layers[0] as IAnnotationLayer;
                sectionTemplateWidth = layer.Width;
                sectionTemplateHeight = layer.Height;
            }

            // The step is complete exactly when at least one section has been found.
            if (workflow.FoundSections.Count > 0)
            {
                base.IsCompleted = true;
            }
            else
            {
                base.IsCompleted = false;
            }

            TriggerChange(StepSelected);
        }

        /// <summary>
        /// Stuff we want to do after we complete this workflow step.
        /// </summary>
        protected override void OnStepCompleted()
        {
            base.OnStepCompleted();

            // Hot keys work only while the step is active. Known sections are locked once the step
            // is done.
            this.appHotKeysService.AppKeyDownPressed -= ApplicationHotkeysService_AppKeyDownPressed;
            this.appHotKeysService.AppKeyUpPressed -= ApplicationHotkeysService_AppKeyUpPressed;

            workflow.LockAllKnownSections();
        }

        /// <summary>
        /// Perform after page selected logic.
        /// </summary>
        protected override void OnStepSelected()
        {
            base.OnStepSelected();

            workflow.UnlockAllKnownSections();

            // Removing before adding means that selecting the step repeatedly never subscribes
            // twice.
            this.appHotKeysService.AppKeyDownPressed -= ApplicationHotkeysService_AppKeyDownPressed;
            this.appHotKeysService.AppKeyDownPressed += ApplicationHotkeysService_AppKeyDownPressed;

            this.appHotKeysService.AppKeyUpPressed -= ApplicationHotkeysService_AppKeyUpPressed;
            this.appHotKeysService.AppKeyUpPressed += ApplicationHotkeysService_AppKeyUpPressed;
        }

        /// <summary>
        /// Event that triggers when the application key hot keys up is invoked.
        /// </summary>
        /// <param name="sender">What sent the event</param>
        /// <param name="e">The event args</param>
        private void ApplicationHotkeysService_AppKeyUpPressed(object sender, KeyEventArgs e)
        {
            if (HotKeyPressing)
            {
                arrayTomoLayerHelper.SetLayerSelectionState(true);
                viewerInteractionService.RequestResetToDefaultControl();
                HotKeyPressing = false;
                HotKeyPressChanged.Invoke(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event that triggers when the application key hot keys down is invoked.
        /// </summary>
        /// <param name="sender">What sent the event</param>
        /// <param name="e">The event args</param>
        private void ApplicationHotkeysService_AppKeyDownPressed(object sender, KeyEventArgs e)
        {
            // S starts placement only if this is the current step, a template with known size
            // exists, the key is not already held, and no template is being defined.
            if (IsCurrentStep && SectionTemplateImage != null && sectionTemplateSizeKnown && e.Key == Key.S && !HotKeyPressing && !definingSectionTemplate)
            {
                HotKeyPressing = true;
                HotKeyPressChanged.Invoke(sender, EventArgs.Empty);
                // Not awaited. The placement loop keeps running and reads HotKeyPressing after
                // this handler returns.
                this.ManuallyPlaceSection();
            }
        }

        /// <summary>
        /// An invoked instance of a call for when our step was selected.
        /// </summary>
        public event EventHandler StepSelected;

        /// <summary>
        /// Ends the step, stopping a running search and releasing the hot keys.
        /// </summary>
        public override void EndStep()
        {
            // Cancels a running search before the hot keys are released.
            this.CancelSearch();
            this.appHotKeysService.AppKeyDownPressed -= ApplicationHotkeysService_AppKeyDownPressed;
            this.appHotKeysService.AppKeyUpPressed -= ApplicationHotkeysService_AppKeyUpPressed;
        }

        /// <summary>
        /// Allows the user to perform the analysis needed to find our search grid for this current group
        /// </summary>
        public async Task DefineSectionTemplate()
        {
            try
            {
                definingSectionTemplate = true;

                var confirmationResult = MessageDialog.Result.Ok;
                // The warning is shown only when sections already exist. Otherwise the reset goes
                // ahead without asking.
                if (workflow.ATLayerGroup != null && arrayTomoLayerHelper.CurrentSectionGroup.Layers.Count > 0)
                {
                    confirmationResult = dialogService.ShowMessage("Section Reset Warning",
                        "Re-creating the pattern image will result in clearing all the sections previously found.\n\n" +
                        "Are you sure you wish to proceed?",
                        MessageDialog.ButtonPreset.OkCancel,
                        MessageDialog.DialogIcon.Warning
                    );
                }

                if (confirmationResult == MessageDialog.Result.Ok)
                {
                    // Data is cleared before the area is selected, so cancelling the selection
                    // afterwards still leaves the data cleared.
                    await workflow.ResetAllATData();

                    //Gets a 1024px image representing a small section of the stage that the user selects in the viewer as well as the scale.
                    var result = await viewerInteractionService.RequestImageFromAreaSelection(1024);
                    if (result.Canceled)
                    {
                        return;
                    }

                    var viewerDragData = result.DragData;
                    IsCompleted = false;

                    var bitMap = BitmapToImageSource(result.Image);
                    // Scale is drag width per image pixel. A width of 0.002 over 1024 px gives
                    // about 1.95e-6 per pixel.
                    var sectionScaleFactor = result.DragData.Width / bitMap.PixelWidth;

                    // The new group is created first so that CurrentSectionGroup refers to it
                    // below.
                    arrayTomoLayerCreationService.CreateNewSampleArrayGroup();
                    var sectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                    SectionTemplateImage = new ATPatternImage(bitMap, sectionScaleFactor);
                    // When the stage reports no rotation, 0° is used.
                    Angle r = microscopeManager.CurrentStagePosition.R != null ? microscopeManager.CurrentStagePosition.R.Value : Angle.FromDegrees(0);

                    // Create a new Section layer in the tree view and the viewer.
                    var layer = arrayTomoLayerCreationService.CreateSectionLayer(sectionGroup,
                        new Position(new Length(viewerDragData.X, Length.LengthUnit.Meters), new Length(viewerDragData.Y, Length.LengthUnit.Meters)),
                        viewerDragData.Width, viewerDragData.Height, viewerDragData.ViewerRotation, r, annotationManager);

                    // Cached so that every manually placed section gets the template's dimensions.
                    sectionTemplateWidth = layer.Width;
                    sectionTemplateHeight = layer.Height;
                    sectionTemplatePosition = layer.StagePosition.ToBaseType();

                    // set the permission so we don't accidentally select it when using the view finder'
                    layer.Permissions = LayerPermission.Delete;

                    workflow.HasOrderedSections = false;

                    DetermineStepState();
                }
            }
            catch (Exception ep)
            {
                ReportAndShowError("Error occurred trying to define the section template.", ep);
            }
            finally
            {
                // Cleared on every exit path, including cancel and error, so the S hot key works
                // again.
                definingSectionTemplate = false;
            }
        }

        /// <summary>
        /// This method will use open CV to process all applied image layers and match them against the section template.
        /// If found any results will be added to the section fider.
        /// </summary>
        /// <returns></returns>
        public async Task RunSectionFinder()
        {
            try
            {
                // Set before the early returns. The finally block always clears it.
                RunningSectionFinder = true;

                if (workflow.SelectedSearchImages.Count == 0)
                {
                    dialogService.ShowMessage("No search images", "No image layers selected to perform the search on. Please select at least one.",
                        MessageDialog.ButtonPreset.Ok,
                        MessageDialog.DialogIcon.Info);
                    return;
                }

                if (SectionTemplateImage == null)
                {
                    dialogService.ShowMessage("No pattern image", "No pattern image created. Please create a pattern image to search with.",
                        MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Info);
                    return;
                }

                //Setup Token to cancel the Section Finder when Cancel is pressed.
                stopSectionFinderTokenSource?.Dispose();
                // Any previous source is disposed above before being replaced, so each run has its
                // own token.
                stopSectionFinderTokenSource = new CancellationTokenSource();

                // Each run starts from empty data, so the duplicate check compares only sections
                // found in this run.
                await workflow.ResetAllATData();

                IsCompleted = false;

                var searchLayers = new List<IVisibleLayer>();
                foreach (var searchLayerData in workflow.SelectedSearchImages)
                {
                    searchLayers.Add(searchLayerData.Layer);
                }

                var searchImagesWithNoResults = new List<string>();

                foreach (var searchImage in searchLayers)
                {
                    // Each image is matched on its own so that images with no matches can be named
                    // in the final report.
                    var list = new List<IVisibleLayer> { searchImage };

                    var settings = new PatternImageFinderParameters(SearchThreshold, FoundSectionsLimit, 0.7, 3.0, -179.0, 179.0);

                    var results = await imageProcessingService.MatchAndFindImages(settings, list, SectionTemplateImage.PatternImage, SectionTemplateImage.PatternImagePixelSize,
                        (complete, status) =>
                        {
                            // The cast truncates the reported completion to a whole number.
                            Progress = (int)(complete);
                            ProgressText = status;
                        }, stopSectionFinderTokenSource.Token);

                    //Close the cancel dialog.
                    if (stopSectionFinderTokenSource.IsCancellationRequested)
                    {
                        // On cancel, sections already created from earlier images remain. The
                        // finally block still marks the step complete if any exist.
                        stoppingSearchDialog.Close();
                        stopSectionFinderTokenSource.Dispose();
                        return;
                    }

                    // An image without matches is not an error. It is listed in the report and the
                    // search moves on.
                    if (results.FoundLocations.Count == 0)
                    {
                        searchImagesWithNoResults.Add(searchImage.DisplayName);
                        continue; //Go to next search image.
                    }

                    //No section group yet created so create it.
                    if (workflow.ATLayerGroup == null)
                    {
                        arrayTomoLayerCreationService.CreateNewSampleArrayGroup();
                    }

                    workflow.OverviewPatternImage = SectionTemplateImage;

                    var layerGroup = arrayTomoLayerHelper.CurrentSectionGroup;

                    using (var resultsProgressDialog = dialogService.ShowWaitingDialog("Generating Results. Please wait...", "Generating Results"))
                    {
                        var resultCount = results.FoundLocations.Count;
                        double count = 0;

                        // When the stage reports no rotation, 0° is used.
                        Angle stageAngle = microscopeManager.CurrentStagePosition.R ?? Angle.FromDegrees(0);

                        foreach (var location in results.FoundLocations)
                        {
                            // The location is rotated by its own stage R, the same frame the
                            // duplicate check uses for existing sections.
                            Point pointRotatedByItsOwnStageR = RotatePoint(location.StagePosition.X.Value.Meters, location.StagePosition.Y.Value.Meters, location.StagePosition.R.Value.Degrees);

                            if (CheckSectionDistanceFromExistingSections(pointRotatedByItsOwnStageR))
                            {
                                //remove rotation implicitly applied in viewer by rotating back to 0, inverse of above rotate call
                                Point stageCoordsNoStageRotation = RotatePoint(pointRotatedByItsOwnStageR.X, pointRotatedByItsOwnStageR.Y, -stageAngle.Degrees);

                                //matched sections angles need to be rotated to account for viewer image/stage angle
                                Angle rotatedMatchedAngle = location.R + location.StagePosition.R.Value - stageAngle;

                                IAnnotationLayer sectionAnnotationLayer = arrayTomoLayerCreationService.CreateSectionLayer(layerGroup,
                                    new Position(stageCoordsNoStageRotation.X, stageCoordsNoStageRotation.Y), //creates offset locations, precise enough.
                                    location.Width, location.Height, rotatedMatchedAngle, stageAngle, annotationManager);
                                workflow.FoundSections.Add(sectionAnnotationLayer);
                            }

                            count = count + 1;

                            // Percentage of locations processed. The third of 12 reports 25.
                            resultsProgressDialog.Content.UpdateProgress((100 * count) / resultCount);
                        }
                    }
                }

                workflow.HasOrderedSections = false;

                if (searchImagesWithNoResults.Count > 0)
                {
                    string message = "There were no matches found in the following search layers:\n\n";
                    foreach (string emptySearchMatch in searchImagesWithNoResults)
                    {
                        message += emptySearchMatch + "\n";
                    }

                    message += "\nYou can rerun the finder or modify the pattern image and rerun across all search images again.";

                    dialogService.ShowMessage("Empty Image Matching Result", message
                    , MessageDialog.ButtonPreset.Ok,
                    MessageDialog.DialogIcon.Info);
                }
            }
            catch (Exception ep)
            {
                ReportAndShowError("Error occurred section finder process.", ep);
            }
            finally
            {
                RunningSectionFinder = false;
                // Completion is set even after an error or cancel when any sections exist.
                if (workflow.FoundSections.Count > 0)
                {
                    IsCompleted = true;
                }
            }
        }

        /// <summary>
        /// Returns false when the point is closer to an existing section centre than that section's
        /// shorter side. For a 2 x 1 mm section, a point 0.8 mm away is rejected and one 1.2 mm
        /// away passes.
        /// </summary>
        private bool CheckSectionDistanceFromExistingSections(Point sectionStageXYNoStageR)
        {
            // Create a point pair from the point's x and y
            Rendario.Types.PointLength newSectionPoint = new Rendario.Types.PointLength
                (new Rendario.Types.Length(sectionStageXYNoStageR.X),
                new Rendario.Types.Length(sectionStageXYNoStageR.Y));

            // evalate distance vector against every section layer already created in the workflow
            foreach (IAnnotationLayer layer in workflow.FoundSections)
            {
                //must do this for each layer bc the layer's stage xy doesn't account for its own rotation
                Point newLocation = RotatePoint(layer.StagePosition.X.Value.Meters, layer.StagePosition.Y.Value.Meters, layer.StagePosition.R.Value.Degrees);

                // Define a point pair from the existing section's rotated coordinates
                Rendario.Types.PointLength existingSectionPoint = new Rendario.Types.PointLength
                    (new Rendario.Types.Length(newLocation.X),
                    new Rendario.Types.Length(newLocation.Y));   

                // Subtract the two points.  This is your distance vector
                Rendario.Types.PointLength distanceVector = newSectionPoint - existingSectionPoint;

                // calculate the distance vector magnitude
                double distanceInMeters = Math.Sqrt(Math.Pow(distanceVector.X.RawValue, 2) + Math.Pow(distanceVector.Y.RawValue, 2));

                //detecting distance between centers, a section this close to an existing one is not added.
                if (distanceInMeters < Math.Min(layer.Height.Meters, layer.Width.Meters))
                {
                    return false;
                }
            }
            //every layer evalated and the sectionLocation matched not have any nearby layers.
            return true;
        }

        /// <summary>
        /// Updates the selected ITileLayers the pattern image will be matched against in the section finder.
        /// </summary>
        /// <param name="selectedLayers">The selected tile layers.</param>
        public void UpdateSelected(List<ILayer> selectedLayers)
        {
            try
            {
                // Replaces the whole selection. Layers that are not visible layers are dropped
                // without notice.
                var tileSets = new List<SearchImageData>();

                foreach (var layer in selectedLayers)
                {
                    var visibleLayer = layer as IVisibleLayer;

                    if (visibleLayer != null)
                    {
                        tileSets.Add(new SearchImageData(visibleLayer));
                    }
                }

                workflow.SelectedSearchImages = tileSets;
            }
            catch (Exception ep)
            {
                ReportAndShowError("Error occurred trying to updated selected search images.", ep);
            }
        }

        /// <summary>
        /// Determines whether the given ILayer is selected as one the a search layers.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <returns>If the layer is selected as a search layer</returns>
        public bool IsLayerSelected(ILayer layer)
        {
            // Match by layer reference.
            return workflow.SelectedSearchImages.FirstOrDefault(item => item.Layer == layer) != null;
        }

        /// <summary>
        /// Cancels the section finder when the 'Cancel' is pressed.
        /// </summary>
        public void CancelSectionFinder()
        {
            try
            {
                this.CancelSearch();
            }
            catch (Exception ep)
            {
                ReportAndShowError("Error occurred trying to stop section finder.", ep);
            }
        }

        /// <summary>
        /// Determines whether [has selected search image] [the specified item].
        /// </summary>
        /// <returns>Has a selected search image.</returns>
        public bool HasSelectedSearchImage()
        {
            return workflow.SelectedSearchImages.Count > 0;
        }

        /// <summary>
        /// Allows the user to manually place a section.
        /// </summary>
        public async Task ManuallyPlaceSection()
        {
            try
            {
                this.selectionService.SelectLayer(null);
                if (arrayTomoLayerHelper.CurrentSectionGroup == null)
                {
                    arrayTomoLayerCreationService.CreateNewSampleArrayGroup();
                }

                // Layer selection is turned off while placing. The finally block turns it back on.
                arrayTomoLayerHelper.SetLayerSelectionState(false);

                //Create the default polygon as required by the stage point offset graphic request.
                Length left = -sectionTemplateWidth / 2;
                Length right = sectionTemplateWidth / 2;
                Length top = sectionTemplateHeight / 2;
                Length bottom = -sectionTemplateHeight / 2;

                var offsetpolygon = new List<Position>
                {
                    new Position(left,top),
                    new Position(right, top),
                    new Position(right, bottom),
                    new Position(left, bottom),
                    new Position(left, top)
                };

                var keepPlacing = true;
                // Places one section per click. Placement continues only while the S hot key is
                // held.
                while (keepPlacing)
                {
                    //Request a stage point using the offset graphic.
                    var result = await viewerInteractionService.RequestStagePoint(new StagePointGraphic(offsetpolygon, false));

                    //If the graphic increase was cancelled, then exit gracefully.
                    if (result.Canceled)
                    {
                        return;
                    }

                    this.PlaceSection(result);
                    workflow.HasOrderedSections = false;
                    this.DetermineStepState();
                    if (!HotKeyPressing)
                    {
                        return;
                    }
                }
            }
            catch (Exception ep)
            {
                ReportAndShowError("Error occurred trying to manually place section.", ep);
            }
            finally
            {
                // Runs on cancel and on error too, so the viewer always returns to default
                // control.
                viewerInteractionService.RequestResetToDefaultControl();
                arrayTomoLayerHelper.SetLayerSelectionState(true);
            }
        }

        /// <summary>
        /// Wipes all the found sections and tilesets and stack acquisitions recorded related to those sections.
        /// </summary>
        public async Task WipeAllData()
        {
            var confirmationResult = MessageDialog.Result.Ok;
            // Confirmation is asked only when sections exist.
            if (workflow.ATLayerGroup != null && arrayTomoLayerHelper.CurrentSectionGroup.Layers.Count > 0)
            {
                confirmationResult = dialogService.ShowMessage("Clear Existing Data",
                    "Deleting all sections will result in clearing all tile set array data acquired within sections.\n\n" +
                    "Are you sure you wish to proceed?",
                    MessageDialog.ButtonPreset.OkCancel,
                    MessageDialog.DialogIcon.Warning
                );
            }

            if (confirmationResult == MessageDialog.Result.Ok)
            {
                await workflow.ResetAllATData();
            }
        }

        /// <summary>
        /// Converts a bitmap to image source.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <returns>Converted bitmap</returns>
        private BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            // OnLoad makes BitmapImage read the whole stream in EndInit, so the memory stream can
            // be disposed on return.
            using (MemoryStream memory = new MemoryStream())
            {
                // BMP is used so the round trip does not lose pixel data.
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        /// <summary>
        /// Places a new section when the stage point offset graphic was successfully applied.
        /// </summary>
        /// <param name="args">The point of interest argument.</param>
        private void PlaceSection(ViewerStagePositionEventArgs args)
        {
            try
            {
                var sectionLayerGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                // A stage that cannot rotate gets 0°. Otherwise the stage must report a rotation.
                Angle r = microscopeManager.CanRotateStage ? microscopeManager.CurrentStagePosition.R.Value : Angle.FromDegrees(0);
                var layer = arrayTomoLayerCreationService.CreateSectionLayer(sectionLayerGroup, args.StagePositon, sectionTemplateWidth, sectionTemplateHeight,
                    args.ViewerRotation, r, annotationManager);
                workflow.CheckForFoundSections();

                // Snapping needs a previous section to project from, so the first section in the
                // group never snaps.
                if (SnapViewOnCreation && sectionLayerGroup.Layers.IndexOf(layer) > 0)
                {
                    var previousLayer = sectionLayerGroup.Layers[sectionLayerGroup.Layers.IndexOf(layer) - 1] as IAnnotationLayer;
                    arrayTomoLayerHelper.MoveViewToProjectedSection(previousLayer, layer);
                }
            }
            catch (Exception ep)
            {
                var message = "Error occurred trying to add a new section. Message: " + ep.Message;
                dialogService.ShowUnexpectedError(message, ep, true);
            }
        }

        /// <summary>
        /// Triggered when the layers are changed.
        /// </summary>
        /// <param name="sender">What sent the event.</param>
        /// <param name="layerEventArgs">The event arguments.</param>
        private void LayersChanged(object sender, LayerEventArgs layerEventArgs)
        {
            // Layer churn during a search is ignored, and so is churn while another step is
            // current. Otherwise rebuilds are debounced.
            if (!RunningSectionFinder && IsCurrentStep)
            {
                this.ResetTimer();
            }
        }

        /// <summary>
        /// Triggered when the layer removed is removed.
        /// </summary>
        /// <param name="sender">What sent the event.</param>
        /// <param name="e">The event argument.</param>
        private void LayerRemoved(object sender, LayerEventArgs e)
        {
            // Once the group is empty, the template is cleared, so the S hot key stays disabled
            // until a new template is defined.
            if (!RunningSectionFinder)
            {
                //Remove the template data if the layer is empty.
                if (arrayTomoLayerHelper.CurrentSectionGroup == null || arrayTomoLayerHelper.CurrentSectionGroup.Layers.Count == 0)
                {
                    SectionTemplateImage = null;
                    sectionTemplateWidth = Length.Empty;
                    sectionTemplateHeight = Length.Empty;
                    sectionTemplatePosition = new Position();
                }
            }
        }

        private void ResetTimer()
        {
            // Stop followed by Start restarts the full 500 ms wait.
            this.updateSearchLayersDebounceTimer?.Stop();
            this.updateSearchLayersDebounceTimer?.Start();
        }

        private void UpdateSearchLayers()
        {
            // Stopping the timer keeps a pending tick from rebuilding again right after a direct
            // call.
            this.updateSearchLayersDebounceTimer?.Stop();
            AvailableImages.Clear();

            // Root groups are listed in the reverse of the order returned by the layer manager.
            foreach (var layerGroup in layersManagerService.GetRootLayerGroups().Reverse())
            {
                var searchImage = BuildSearchImage(layerGroup);
                if (searchImage != null)
                {
                    AvailableImages.Add(searchImage);
                }
            }

            AvailableImagesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the tree of search candidates recursively. Hidden, annotation and measurement
        /// layers are excluded. Groups are kept only if at least one child qualifies.
        /// </summary>
        private SearchImage BuildSearchImage(ILayer layer)
        {
            if (layer.HiddenInTreeview)
            {
                return null;
            }

            SearchImage searchImage = null;
            if (layer is IAnnotationLayer)
            {
                return null;
            }

            if (layer is IMeasurementLayer)
            {
                return null;
            }

            // Tilesets are grouped tiles
            if (layer is ITileLayer tileLayer)
            {
                // Tile layers return here, before the IVisibleLayer branch, so one without
                // acquired tiles is never offered.
                if (tileLayer.HasAcquiredTiles)
                {
                    searchImage = new SearchImage(tileLayer);
                }

                return searchImage;
            }

            if (layer is IVisibleLayer layerVisible)
            {
                searchImage = new SearchImage(layerVisible);
            }
            else if (layer is ILayerGroup groupLayer && groupLayer.Layers.Count > 0)
            {
                searchImage = new SearchImage(groupLayer);

                foreach (var childLayer in groupLayer.Layers)
                {
                    var childSearchImage = BuildSearchImage(childLayer);

                    if (childSearchImage != null)
                    {
                        searchImage.ChildSearchImages.Add(childSearchImage);
                    }
                }

                // Do not add group layers without children
                if (searchImage.ChildSearchImages.Count == 0)
                {
                    searchImage = null;
                }
            }

            return searchImage;
        }

        private void CancelSearch()
        {
            if (RunningSectionFinder)
            {
                // Cancel only signals the token. RunSectionFinder stops once the current match
                // call returns, then closes the dialog.
                stopSectionFinderTokenSource.Cancel();
                stoppingSearchDialog = dialogService.ShowWaitingDialog("Stopping auto section finder. Please wait...", "Stopping Section Finder");
            }
        }

        /// <summary>
        /// Positive degrees rotate (1, 0) towards (0, 1). At 90°, (1, 0) becomes (0, 1).
        /// </summary>
        private Point RotatePoint(double xInMeters, double yInMeters, double rotationDegrees)
        {
            Point rotateVector = new Point(xInMeters, yInMeters);
            Matrix matrix = Matrix.Identity;
            matrix.Rotate(rotationDegrees);
            return matrix.Transform(rotateVector);
        }

        /// <summary>
        /// Releases layer event subscriptions and owned resources. The hot keys are released by
        /// EndStep and OnStepCompleted instead.
        /// </summary>
        public void Dispose()
        {
            this.layersManagerService.LayerAdded -= LayersChanged;
            this.layersManagerService.LayerRemoved -= LayersChanged;
            this.layersManagerService.LayerRemoved -= LayerRemoved;
            this.layersManagerService.LayerMoved -= LayersChanged;
            this.layersManagerService.TileLayerAcquiredChanged -= LayersChanged;
            this.stopSectionFinderTokenSource?.Dispose();
            this.stoppingSearchDialog?.Dispose();
            this.updateSearchLayersDebounceTimer.Elapsed -= UpdateSearchLayersDebounceTimer_Elapsed;
            this.updateSearchLayersDebounceTimer?.Dispose();
        }
    }
}
