/*
 * Drives the section finder step's screen. It mirrors the step's pattern image, progress and
 * running state, and turns the step's available search images into a tree of selectable items.
 * User ticks in that tree are collected into a flat list of layers and pushed to the step with
 * UpdateSelected. Select-all and clear-all do the same in one pass while detached from the
 * per-item events. After changes to the pattern, the images or the selection, CheckCanRun
 * re-evaluates CanRun and CannotRunReason.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Common.Services;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class SectionFinderStepViewModel : BaseWorkflowStepViewModel
    {
        private readonly SectionFinderStep step;

        /// <summary>
        /// Looked up again on every access.
        /// </summary>
        private static IDispatcherService DispatcherService { get { return MapsServices.GetService<IDispatcherService>(); } }

        /// <summary>
        /// The image refresh sets this to whether the step offered no root images.
        /// </summary>
        private bool noLayers = false;
        
        private bool canRun;

        private string cannotRunReason;
        
        public ICommand GrabImageCommand { get; }
        
        public IMapsAsyncCommand RunScriptCommand { get; }
        
        public ICommand CancelSectionFinderCommand { get; }

        public ICommand SelectAllSearchImagesCommand { get; }

        public ICommand ClearAllSearchImagesCommand { get; }

        public ICommand ShowOptionsCommand { get; }
        
        /// <summary>
        /// Null when the step has no overview pattern image, which CheckCanRun treats as not
        /// runnable.
        /// </summary>
        public BitmapSource PatternImage { get { return step.OverviewPatternImage?.PatternImage; } }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value has not changed.
        /// </summary>
        public bool NoLayers
        {
            get { return noLayers; }
            set
            {
                noLayers = value;
                OnPropertyChanged("NoLayers");
            }
        }

        /// <summary>
        /// Unlike NoLayers, this notifies only when the value actually changes.
        /// </summary>
        public bool CanRun
        {
            get { return canRun; }
            set
            {
                if (canRun != value)
                {
                    canRun = value;
                    OnPropertyChanged("CanRun");
                }
            }
        }

        public string CannotRunReason
        {
            get { return cannotRunReason; }
            set
            {
                cannotRunReason = value;
                OnPropertyChanged("CannotRunReason");
            }
        }

        public ObservableCollection<SelectableSearchImage> OverviewImages { get; }
        
        public string ProgressText { get { return step.ProgressText; } }
        public int Progress { get { return step.Progress; } }

        public bool Running { get { return step.Running; } }
        
        public SectionFinderSettingsViewModel SectionFinderSettingsViewModel { get; }

        /// <summary>
        /// Holds the items whose layer the step reported as selected during the last tree rebuild;
        /// they are ticked again once the rebuild is done.
        /// </summary>
        private readonly List<SelectableSearchImage> previousSelectedImages = new List<SelectableSearchImage>();
        
        public SectionFinderStepViewModel(SectionFinderStep step)
        {
            this.step = step;

            // A new pattern can change whether the finder can run, so the check runs again here.
            this.step.OverviewPatternImageChanged += (sender, args) =>
            {
                OnPropertyChanged("PatternImage");
                CheckCanRun();
            };

            step.ProgressChanged += (sender, args) =>
            {
                OnPropertyChanged("Progress");
            };

            step.ProgressTextChanged += (sender, args) =>
            {
                OnPropertyChanged("ProgressText");
            };
            
            step.RunningChanged += (sender, args) => {
                OnPropertyChanged("Running");
            };

            GrabImageCommand = new MapsCommand(_ => step.GrabPatternImage(), "GrabImageCommand");
            
            RunScriptCommand = new MapsAsyncCommand(_ => step.RunSectionFinder(), "RunScriptCommand");
            
            CancelSectionFinderCommand = new MapsCommand(_ =>
                step.CancelSectionFinder(), "CancelSectionFinderCommand");

            SelectAllSearchImagesCommand = new MapsCommand(_ => SelectAllSearchImages(), "SelectAllSearchImagesCommand");

            ClearAllSearchImagesCommand = new MapsCommand(_ => ClearAllSearchImages(), "ClearAllSearchImagesCommand");

            // Null-conditional because the settings view model is assigned only at the end of this
            // constructor.
            ShowOptionsCommand = new MapsCommand(_ => SectionFinderSettingsViewModel?.ShowSettings(),
                "ShowOptionsCommand");

            this.step.AvailableImagesChanged += AvailableImagesChanged;
            
            // Only the pattern binding is refreshed here; CanRun is not checked again.
            this.step.StepSelected += (sender, args) => OnPropertyChanged("PatternImage");
            
            OverviewImages = new ObservableCollection<SelectableSearchImage>();
            
            SectionFinderSettingsViewModel = new SectionFinderSettingsViewModel(step);
        }
        
        private void AvailableImagesChanged(object sender, EventArgs eventArgs)
        {
            // The rebuild runs through the dispatcher, and any failure inside it is logged and
            // shown in a dialog instead of escaping.
            DispatcherService.Invoke(() =>
            {
                try
                {
                    OverviewImages.Clear();
                    // Cleared before the rebuild so that it holds only items of the new tree.
                    previousSelectedImages.Clear();
                    foreach (var searchImage in step.AvailableImages)
                    {
                        OverviewImages.Add(BuildSelectableSearchImage(searchImage, null));
                    }

                    // Selection is restored only after the whole tree exists and every item has
                    // its SelectedChanged handler, so any recalculation it triggers sees the
                    // complete OverviewImages.
                    foreach (var selectablePreviousImage in previousSelectedImages)
                    {
                        selectablePreviousImage.Selected = true;
                    }

                    // Example: if the step offers no images, NoLayers becomes true and CheckCanRun
                    // reports that no layers are available, unless the pattern image is already
                    // missing.
                    NoLayers = OverviewImages.Count == 0;
                    CheckCanRun();
                }
                catch (Exception e)
                {
                    var message = "Error trying to refresh available images in section finder step view model. " +
                                  "See logs for details.";
                    ShowError(message, e);
                }
            });
        }

        /// <summary>
        /// Builds depth first: children are created with this item as their parent before the item
        /// itself is checked against the step's selection and subscribed. Nested items are
        /// therefore added to previousSelectedImages before their parents.
        /// </summary>
        private SelectableSearchImage BuildSelectableSearchImage(SearchImage inputImage, SelectableSearchImage parent)
        {
            var overviewImage = new SelectableSearchImage(inputImage.Layer, parent);
            if (inputImage.ChildSearchImages.Count > 0)
            {
                foreach (var childImage in inputImage.ChildSearchImages)
                {
                    overviewImage.ChildOverviewImages.Add(BuildSelectableSearchImage(childImage, overviewImage));
                }
            }

            if (step.IsLayerSelected(inputImage.Layer))
            {
                previousSelectedImages.Add(overviewImage);
            }

            overviewImage.SelectedChanged += SelectedChanged;
            
            return overviewImage;
        }

        /// <summary>
        /// Recomputes the entire selection from every root rather than applying the single change,
        /// then hands the step the full list.
        /// </summary>
        private void SelectedChanged(object sender, EventArgs eventArgs)
        {
            List<ILayer> selected = new List<ILayer>();

            foreach (var searchImage in OverviewImages)
            {
                selected.AddRange(CheckChildImagesForSelected(searchImage));
            }
            
            step.UpdateSelected(selected);
            
            CheckCanRun();
        }

        /// <summary>
        /// A Selected of null counts as selected, the same as true. Example: a parent at null with
        /// one child at true yields both layers, parent first, and a parent at false still
        /// contributes any selected children.
        /// </summary>
        private List<ILayer> CheckChildImagesForSelected(SelectableSearchImage image)
        {
            var returnList = new List<ILayer>();

            if (image.Selected == true || image.Selected == null)
            {
                returnList.Add(image.Layer);
            }

            foreach (var childImage in image.ChildOverviewImages)
            {
                returnList.AddRange(CheckChildImagesForSelected(childImage));
            }

            return returnList;
        }

        /// <summary>
        /// Starts from runnable and stops at the first failing check, in the order pattern, layers,
        /// selection. Example: with no pattern and no layers the reason is "No pattern image has
        /// been defined.".
        /// </summary>
        private void CheckCanRun()
        {
            CanRun = true;

            if (PatternImage == null)
            {
                CannotRunReason = "No pattern image has been defined.";
                CanRun = false;
                return;
            }

            if (NoLayers)
            {
                CannotRunReason = "No image layers available to search in.";
                CanRun = false;
                return;
            }

            if (!step.HasSelectedSearchImage())
            {
                CannotRunReason = "No image layers have been selected to search in.";
                CanRun = false;
                return;
            }
        }

        /// <summary>
        /// Ticks every item in the tree, sends the step one list of all layers and checks
        /// runnability again; failures are logged and shown in a dialog.
        /// </summary>
        private void SelectAllSearchImages()
        {
            try
            {
                var list = new List<ILayer>();
                foreach (var searchImage in OverviewImages)
                {
                    list.AddRange(BuildSelectedList(searchImage));
                }

                step.UpdateSelected(list);

                CheckCanRun();
            }
            catch (Exception e)
            {
                var message = "Error occurred trying to select all search images.";
                Log.Error(message, e);
                MapsServices.GetService<IDialogService>().ShowUnexpectedError(message, e);
            }
        }
        
        /// <summary>
        /// Unticks every item, then sends the step an empty list rather than reading the tree back.
        /// </summary>
        private void ClearAllSearchImages()
        {
            try
            {
                foreach (var searchImage in OverviewImages)
                {
                    UnselectAll(searchImage);
                }

                step.UpdateSelected(new List<ILayer>());

                CheckCanRun();
            }
            catch (Exception e)
            {
                var message = "Error occurred trying to clear all selected search images.";
                Log.Error(message, e);
                MapsServices.GetService<IDialogService>().ShowUnexpectedError(message, e);
            }
        }

        /// <summary>
        /// The handler is detached while Selected is set, so the per-item recalculation in
        /// SelectedChanged does not run once for each item; the caller sends the whole list
        /// instead. Each layer is added before its children, depth first.
        /// </summary>
        private List<ILayer> BuildSelectedList(SelectableSearchImage searchImage)
        {
            var list = new List<ILayer>();
            
            searchImage.SelectedChanged -= SelectedChanged;
            
            list.Add(searchImage.Layer);
            searchImage.Selected = true;
            
            searchImage.SelectedChanged += SelectedChanged;

            foreach (var child in searchImage.ChildOverviewImages)
            {
                list.AddRange(BuildSelectedList(child));
            }

            return list;
        }

        /// <summary>
        /// Uses the same detach, set and reattach steps as BuildSelectedList, applied recursively
        /// to every child.
        /// </summary>
        private void UnselectAll(SelectableSearchImage searchImage)
        {
            searchImage.SelectedChanged -= SelectedChanged;

            searchImage.Selected = false;
            
            searchImage.SelectedChanged += SelectedChanged;

            foreach (var child in searchImage.ChildOverviewImages)
            {
                UnselectAll(child);
            }
        }
    }
}
