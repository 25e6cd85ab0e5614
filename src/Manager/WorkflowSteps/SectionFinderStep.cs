/*
 * Lets the user capture a pattern image from an area of the viewer, choose image layers to search,
 * and run pattern matching over each chosen layer, turning every match into a section layer on the
 * shared workflow. The constructor subscribes to layer add, remove and move events so the tree of
 * searchable layers is rebuilt while this step is current. Dispose removes those subscriptions.
 * RunSectionFinder and TryCancelOfSearch share a cancellation token source and a "stopping"
 * dialog: the cancel path triggers the token and opens the dialog, and the search loop closes it
 * once it notices. The step is skipped unless the workflow is in Auto detection mode.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Common.OpenCV;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using static Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public sealed class SectionFinderStep : ArrayTomoWorkflowStep, IDisposable
    {
	    /// <summary>
	    /// The pattern image lives on the workflow, so this property only forwards to it and raises
	    /// the change event.
	    /// </summary>
	    public ATPatternImage OverviewPatternImage
	    {
		    get => workflow.OverviewPatternImage;
		    set { workflow.OverviewPatternImage = value; TriggerChange(OverviewPatternImageChanged); }
	    }
	    public event EventHandler OverviewPatternImageChanged;

		/// <summary>
		/// The same list instance is cleared and refilled by UpdateSearchLayers, and consumers
		/// learn of each refill through AvailableImagesChanged.
		/// </summary>
		public List<SearchImage> AvailableImages { get; private set; }
        public event EventHandler AvailableImagesChanged;

        public string ProgressText
        {
            get => progressText;
            set { progressText = value; TriggerChange(ProgressTextChanged); }
        }
        public event EventHandler ProgressTextChanged;

        public int Progress
        {
            get => progress;
            set { progress = value; TriggerChange(ProgressChanged); }
        }
        public event EventHandler ProgressChanged;

        /// <summary>
        /// True while RunSectionFinder is working. It blocks layer-tree rebuilds and is the only
        /// condition under which a cancel request acts.
        /// </summary>
        public bool Running
        {
            get => running;
            set { running = value;  TriggerChange(RunningChanged); }
        }
        public event EventHandler RunningChanged;

        public double SearchThreshold
        {
            get => searchThreshold;
            set { searchThreshold = value; TriggerChange(SearchThresholdChanged); }
        }
        public event EventHandler SearchThresholdChanged;

        public int FoundSectionsLimit
        {
            get => foundSectionsLimit;
            set { foundSectionsLimit = value; TriggerChange(FoundSectionsLimitChanged); }
        }
        public event EventHandler FoundSectionsLimitChanged;

        public event EventHandler StepSelected;

        /// <summary>
        /// A new source is created for each run and the previous one is disposed at the start of
        /// the next run. TryCancelOfSearch cancels it.
        /// </summary>
        CancellationTokenSource stopSectionFinderTokenSource;

        private string progressText;
        private int progress;
        private bool running = false;

        private double searchThreshold;
        private int foundSectionsLimit;

        /// <summary>
        /// Opened by TryCancelOfSearch and closed by the search loop when it sees the cancellation.
        /// Dispose also releases it.
        /// </summary>
        private IProgressDialogViewModel<IProgressContentViewModel> stoppingSearchDialog;

        #region Services

        /// <summary>
        /// Each service is looked up on every access rather than cached in a field.
        /// </summary>
        private IImageProcessingService imageProcessingService
        {
            get => Maps.Common.Services.MapsServices.GetService<IImageProcessingService>();
        }

        private IViewerInteractionService viewerInteractionService
        {
            get => Maps.Common.Services.MapsServices.GetService<IViewerInteractionService>();
        }

        private ILayersManagerService layersManagerService
        {
            get => Maps.Common.Services.MapsServices.GetService<ILayersManagerService>();
        }

        private IAnnotationManager annotationManager
        {
            get => ATServices.GetService<IAnnotationManager>();
        }

        private IArrayTomoLayerCreationService arrayTomoLayerCreationService
        {
            get => ATServices.GetService<IArrayTomoLayerCreationService>();
        }
        #endregion


        /// <summary>
        /// The default threshold of 0.6 and limit of 300 are passed straight into the finder
        /// parameters of each run.
        /// </summary>
        public SectionFinderStep(IArrayTomoWorkflow workflow) : base("Automatic Section Finder", workflow)
        {
            layersManagerService.LayerAdded += LayersChanged;
            layersManagerService.LayerRemoved += LayersChanged;
            layersManagerService.LayerMoved += LayersChanged;
            AvailableImages = new List<SearchImage>();

            IsCompleted = false;

            SearchThreshold = 0.6;
            FoundSectionsLimit = 300;
        }
	    public override bool SkipStep { get => workflow.SectionDetectionMode != SectionDetectionMode.Auto; }

        /// <summary>
        /// Leaving the step cancels any search that is still running.
        /// </summary>
        public override void EndStep()
        {
            TryCancelOfSearch();
        }

        /// <summary>
        /// Existing found sections mark the step completed, for example when it is revisited after
        /// an earlier run. This method never resets IsCompleted to false.
        /// </summary>
        public override void DetermineStepState()
        {
            base.DetermineStepState();
            this.UpdateSearchLayers();
            TriggerChange(this.StepSelected);

            if (workflow.FoundSections.Count > 0)
            {
                IsCompleted = true;
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot observe failures, so every exception is
        /// caught and reported here. Existing sections trigger a confirmation prompt first. The
        /// area selection then completes before ResetAllATData runs, so a selection that throws
        /// leaves the existing data untouched.
        /// </summary>
        public async void GrabPatternImage()
        {
            try
            {
                Result result = Result.Ok;

                // Without a layer group there is nothing to lose, so the result stays Ok and no
                // prompt appears.
                if (workflow.ATLayerGroup != null)
                {
                    var sectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;

                    if (sectionGroup.Layers.Count > 0)
                    {
                        result = dialogService.ShowMessage("Section Reset Warning", "Re-creating the pattern image will result in clearing all the sections previously found.\n\nAre you sure you wish to proceed?", ButtonPreset.OKAndCancel, DialogIcon.Warning);
                    }
                }

                if (result == Result.Ok)
                {
                    var areaSelectionDetails = await this.viewerInteractionService.RequestImageFromAreaSelection(1024);

                    await workflow.ResetAllATData();

                    IsCompleted = false;

                    var img = BitmapToImageSource(areaSelectionDetails.Image);

                    // The result is the dragged width per image pixel. For example, a selection
                    // 2048 units wide captured as a 1024-pixel image gives 2.
                    var patternImagePixelSize = areaSelectionDetails.DragData.Width / img.PixelWidth;

                    OverviewPatternImage = new ATPatternImage(img, patternImagePixelSize);
                }
            }
            catch (Exception e)
            {
                ReportAndShowError("Error occurred trying to generate search image.", e);
            }
        }

        /// <summary>
        /// Each selected layer is searched in turn, and the matches from every layer are added to
        /// the workflow's found sections. Layers with no matches are reported together in one
        /// message at the end.
        /// </summary>
        public async Task RunSectionFinder()
        {
            using (Performance.Log("Find Sections"))
            {
                try
                {

                    // Both early returns happen before Running is set, but the finally block still
                    // runs for them.
                    if (this.workflow.SelectedSearchImages.Count == 0)
                    {
                        dialogService.ShowMessage("No search images", "No image layers selected to perform the search on. Please select at least one.", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Exclamation);

                        return;
                    }

                    if (this.OverviewPatternImage == null)
                    {
                        dialogService.ShowMessage("No pattern image", "No pattern image created. Please create a pattern image to search with.", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Exclamation);

                        return;
                    }

                    // Earlier results are cleared before the run starts, so each run begins from
                    // an empty set of found sections.
                    await workflow.ResetAllATData();
                    IsCompleted = false;

                    Running = true;
                    var visibleLayers = new List<IVisibleLayer>();

                    foreach (var selectedSearchImage in this.workflow.SelectedSearchImages)
                    {
                        visibleLayers.Add(selectedSearchImage.Layer);
                    }

                    var searchImagesWithNoResults = new List<string>();

                    // The previous source is disposed and replaced so a cancel from an earlier run
                    // cannot affect this one.
                    stopSectionFinderTokenSource?.Dispose();
                    stopSectionFinderTokenSource = new CancellationTokenSource();

                    // Searching one layer at a time allows no-match reporting per layer and a
                    // cancellation check between layers.
                    foreach (var searchImage in visibleLayers)
                    {
                        var images = new List<IVisibleLayer>() { searchImage };

                        // Only the threshold and the result limit come from the step's properties.
                        // The other four arguments are fixed values.
                        var imageFinderParams = new PatternImageFinderParameters(SearchThreshold, FoundSectionsLimit, 0.7, 3.0, -179.0, 179.0);

                        // The callback truncates the completion value to an int for Progress and
                        // passes the status text to ProgressText.
                        var findResults = await imageProcessingService.MatchAndFindImages(imageFinderParams, images,
                                        OverviewPatternImage.PatternImage, OverviewPatternImage.PatternImagePixelSize,
                                        (double complete, string status) =>
                                        {
                                            Progress = (int)complete;
                                            ProgressText = status;
                                        }, stopSectionFinderTokenSource.Token);

                        // Cancellation is checked only after the current layer's match returns.
                        // Returning here skips the no-match message, but the finally block still
                        // clears Running.
                        if (stopSectionFinderTokenSource.IsCancellationRequested)
                        {
                            if(stopSectionFinderTokenSource != null)
                            {
                                stoppingSearchDialog.Close();
                                stopSectionFinderTokenSource.Dispose();
                            }

                            return;
                        }

                        // check if there was a result
                        if (findResults.FoundLocations.Count == 0)
                        {
                            searchImagesWithNoResults.Add(searchImage.DisplayName);
                        }
                        else
                        {
                            // The sample array group is created on the first layer that has
                            // matches.
                            if (workflow.ATLayerGroup == null)
                            {
                                // create initial group
                                arrayTomoLayerCreationService.CreateNewSampleArrayGroup();
                            }

                            workflow.OverviewPatternImage = OverviewPatternImage;

                            var currentSectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                            using (var progressDialog = dialogService.ShowWaitingDialog("Generating Results. Please wait...", "Generating Results"))
                            {
                                // Index is a double, so the percentage is not rounded down by
                                // integer division. For example, 3 of 4 sections gives 75.
                                var foundSectionCount = findResults.FoundLocations.Count;
                                double index = 0;

                                foreach (var workingResult in findResults.FoundLocations)
                                {
                                    // The stage rotation defaults to 0 degrees when the match
                                    // carries no angle.
                                    var position = new Position(workingResult.StagePosition.X, workingResult.StagePosition.Y);

                                    var sectionLayer = arrayTomoLayerCreationService.CreateSectionLayer(currentSectionGroup, position, 
                                            workingResult.Width, workingResult.Height, workingResult.R, 
                                                workingResult.StagePosition.R.HasValue ? workingResult.StagePosition.R.Value : Angle.FromDegrees(0), annotationManager);

                                    workflow.FoundSections.Add(sectionLayer);
                                    index++;

                                    progressDialog.Content.UpdateProgress(100 * index / foundSectionCount);
                                }
                            }

                            // Sections are locked after each layer's results are added, not only
                            // once at the end.
                            workflow.LockAllKnownSections();
                        }
                    }

                    // Each layer without matches is listed on its own line.
                    if (searchImagesWithNoResults.Count > 0)
                    {
                        string message = "There were no matches found in the following search layers:\n\n";

                        foreach (var searchImg in searchImagesWithNoResults)
                        {
                            message += searchImg + "\n";
                        }

                        message += "\nYou can rerun the finder or modify the pattern image and rerun across all search images again.";

                        dialogService.ShowMessage("Empty Image Matching Result", message, Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.ButtonPreset.Ok, Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.DialogIcon.Exclamation);
                    }
                }
                catch (Exception e)
                {
                    ReportAndShowError("Error occurred section finder process.", e);
                }
                finally
                {
                    // Completion depends only on whether any sections exist, so a cancelled run
                    // that found sections on earlier layers still completes the step.
                    Running = false;

                    if(workflow.FoundSections.Count > 0)
                    {
                        IsCompleted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Layers that are not visible layers are dropped. The workflow's selection is replaced as
        /// a whole rather than merged.
        /// </summary>
        public void UpdateSelected(List<ILayer> selectedLayers)
        {
            try
            {
                var selectedSearchImages = new List<SearchImageData>();
                
                foreach (var layer in selectedLayers)
                {
                    if (layer is IVisibleLayer visibleLayer)
                    {
                        selectedSearchImages.Add(new SearchImageData(visibleLayer));
                    }
                }

                this.workflow.SelectedSearchImages = selectedSearchImages;
            }
            catch (Exception e)
            {
                this.ReportAndShowError("Error occurred trying to updated selected search images.", e);
            }
        }

        /// <summary>
        /// The match is by reference on the wrapped layer.
        /// </summary>
        public bool IsLayerSelected(ILayer layer)
        {
            var selectedSearchImage = this.workflow.SelectedSearchImages.FirstOrDefault(item => item.Layer == layer);

            return selectedSearchImage != null;
        }

        public void CancelSectionFinder()
        {
            try
            {
                TryCancelOfSearch();
            }
            catch (Exception e)
            {
                ReportAndShowError("Error occurred trying to stop section finder.", e);
            }
        }

        public bool HasSelectedSearchImage()
        {
            return this.workflow.SelectedSearchImages.Count > 0;
        }

        /// <summary>
        /// Rebuilds are skipped during a run and while another step is current. DetermineStepState
        /// rebuilds the tree when the step is shown again.
        /// </summary>
        private void LayersChanged(object sender, LayerEventArgs layerEventArgs)
        {
            if (!Running && IsCurrentStep)
            {
                this.UpdateSearchLayers();
            }
        }

        /// <summary>
        /// Root layer groups are added in the reverse of the order the layer manager returns them.
        /// </summary>
        private void UpdateSearchLayers()
        {
            this.AvailableImages.Clear();

            var layers = layersManagerService.GetRootLayerGroups();
            foreach (var layer in layers.Reverse())
            {
                SearchImage searchImage = BuildSearchImage(layer);
                if (searchImage != null)
                {
                    this.AvailableImages.Add(searchImage);
                }
            }
            
            AvailableImagesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hidden, annotation and measurement layers yield null. A tile layer is tested before the
        /// general visible-layer case, so one without acquired tiles yields null rather than
        /// falling through to that case. Groups recurse over their children.
        /// </summary>
        private SearchImage BuildSearchImage(ILayer layer)
        {
            if (layer.HiddenInTreeview)
            {
                return null;
            }

            SearchImage searchImage = null;

            if(layer is IAnnotationLayer || layer is IMeasurementLayer)
            {
                return null;
            }
            else if (layer is ITileLayer tileLayer)
            {
                if (tileLayer.HasAcquiredTiles)
                {
                    searchImage = new SearchImage(tileLayer);
                }
            }
            else if (layer is IVisibleLayer visibleLayer)
            {
                searchImage = new SearchImage(visibleLayer);
            }
            else if (layer is ILayerGroup layerGroup)
            {
                // A group is kept only if at least one child produces a search image. An empty
                // group, or one whose children are all unsearchable, yields null.
                if (layerGroup.Layers.Count > 0)
                {
                    searchImage = new SearchImage(layerGroup);

                    foreach (var childLayer in layerGroup.Layers)
                    {
                        var childSearchImage = BuildSearchImage(childLayer);
                        if (childSearchImage != null)
                        {
                            searchImage.ChildSearchImages.Add(childSearchImage);
                        }
                    }

                    // in layer group with no searchable images
                    if(searchImage.ChildSearchImages.Count == 0)
                    {
                        searchImage = null;
                    }
                }
            }

            return searchImage;
        }

        /// <summary>
        /// The bitmap is written to memory as BMP and decoded into a WPF image.
        /// </summary>
        private BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole stream during EndInit, so the image stays usable after
                // the memory stream is disposed on return.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        /// <summary>
        /// Nothing happens when no search is running. The waiting dialog stays open until the
        /// search loop checks the token after its current layer.
        /// </summary>
        private void TryCancelOfSearch()
        {
            // show waiting dialog while search task completes
            if (this.Running)
            {
                this.stopSectionFinderTokenSource.Cancel();

                stoppingSearchDialog = dialogService.ShowWaitingDialog("Stopping auto section finder. Please wait...", "Stopping Section Finder");
            }
        }

        /// <summary>
        /// Releases the event subscriptions made in the constructor, the current token source and
        /// any open stopping dialog.
        /// </summary>
        public void Dispose()
        {
            layersManagerService.LayerAdded -= LayersChanged;
            layersManagerService.LayerRemoved -= LayersChanged;
            layersManagerService.LayerMoved -= LayersChanged;
            this.stopSectionFinderTokenSource?.Dispose();
            this.stoppingSearchDialog?.Dispose();
        }
    }
}
