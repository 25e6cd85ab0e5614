/*
 * Binds a SectionDefinitionStep to the view. Template image, progress and running state are passed
 * through and refreshed from the step's change events. The step's available images are turned into
 * a tree of SelectableSearchImage nodes, and their checked state is pushed back to the step as a
 * flat list of layers. A node selection change, select-all and clear-all each end in one
 * step.UpdateSelected call followed by CheckCanRun, which sets CanRun and the reason key used when
 * running is blocked. Selections the step already holds are restored each time the tree is
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.ViewLookupService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class SectionDefinitionStepViewModel : ViewModelBase
    {
        #region Constructors

        public SectionDefinitionStepViewModel(SectionDefinitionStep step, IDispatcherService dispatcherService, IDialogService dialogService,
                                              IViewLookupService viewLookupService, IATLoggingService loggingService)
        {
            this.step = step;
            this.dispatcherService = dispatcherService;
            this.dialogService = dialogService;
            this.loggingService = loggingService;

            // A new template changes both the image and whether one is defined, and it can change
            // whether the finder may run.
            this.step.SectionTemplateImageChanged += (sender, args) =>
            {
                OnPropertyChanged("SectionTemplateImage");
                OnPropertyChanged("SectionTemplateDefined");
                CheckCanRun();
            };
            this.step.SnapViewOnCreationChanged += (sender, args) =>
            {
                OnPropertyChanged("SnapViewOnCreation");
            };
            // Selecting the step refreshes only the template bindings; run readiness is left as
            // last computed.
            this.step.StepSelected += (sender, args) =>
            {
                OnPropertyChanged("SectionTemplateImage");
                OnPropertyChanged("SectionTemplateDefined");
            };
            this.step.ProgressChanged += (sender, args) =>
            {
                OnPropertyChanged("Progress");
            };
            this.step.ProgressTextChanged += (sender, args) =>
            {
                OnPropertyChanged("ProgressText");
            };
            this.step.RunningChanged += (sender, args) =>
            {
                OnPropertyChanged("Running");
            };
            this.step.AvailableImagesChanged += AvailableImagesChanged;
            this.step.HotKeyPressChanged += Step_HotKeyPressChanged;

            DefineSectionTemplateCommand = new MapsAsyncCommand(_ => step.DefineSectionTemplate(), "DefineSectionTemplateCommand");
            RunScriptCommand = new MapsAsyncCommand(_ => step.RunSectionFinder(), "RunScriptCommand");
            CancelSectionFinderCommand = new MapsCommand(_ => step.CancelSectionFinder(), "CancelSectionFinderCommand");
            SelectAllSearchImagesCommand = new MapsCommand(_ => SelectAllSearchImages(), "SelectAllSearchImagesCommand");
            ClearAllSearchImagesCommand = new MapsCommand(_ => ClearAllSearchImages(), "ClearAllSearchImagesCommand");
            ShowOptionsCommand = new MapsCommand(_ => SectionFinderSettingsViewModel?.ShowSettings(), "ShowOptionsCommand");
            // Manual placement is disabled while the step reports a hot key held;
            // Step_HotKeyPressChanged requeries it.
            ManuallyPlaceSectionCommand = new MapsCommand(_ => step.ManuallyPlaceSection(), () => !step.HotKeyPressing, "ManuallyPlaceSectionCommand");
            WipeAllDataCommand = new MapsCommand(_ => step.WipeAllData(), "ManuallyPlaceSectionCommand");

            OverviewImages = new ObservableCollection<SelectableSearchImage>();
            SectionFinderSettingsViewModel = new SectionFinderSettingsViewModel(this.step, viewLookupService, dialogService, loggingService);
        }

        private void Step_HotKeyPressChanged(object sender, EventArgs e)
        {
            ManuallyPlaceSectionCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Public properties
        public ICommand DefineSectionTemplateCommand { get; }
        public ICommand RunScriptCommand { get; }
        public ICommand CancelSectionFinderCommand { get; }
        public ICommand SelectAllSearchImagesCommand { get; }
        public ICommand ClearAllSearchImagesCommand { get; }
        public ICommand ShowOptionsCommand { get; }
        public IMapsCommand ManuallyPlaceSectionCommand { get; }
        public IMapsCommand WipeAllDataCommand { get; }

        /// <summary>
        /// Null when no template is defined, which makes SectionTemplateDefined false and makes
        /// CheckCanRun block running.
        /// </summary>
        public BitmapSource SectionTemplateImage => step.SectionTemplateImage?.PatternImage;
        public bool SectionTemplateDefined => SectionTemplateImage != null;
        /// <summary>
        /// Set to true when the last tree rebuild produced no root images; it stays false until the
        /// first rebuild.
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
        /// Raises change notification only when the value differs.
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
        public string ProgressText => step.ProgressText;
        public int Progress => step.Progress;
        public bool Running => step.RunningSectionFinder;
        public SectionFinderSettingsViewModel SectionFinderSettingsViewModel { get; }
        /// <summary>
        /// Passes straight through to the step; the step's SnapViewOnCreationChanged event raises
        /// the change notification.
        /// </summary>
        public bool SnapViewOnCreation
        {
            get => step.SnapViewOnCreation;
            set => step.SnapViewOnCreation = value;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Rebuilds the whole tree from the step's images on the dispatcher. previousSelectedImages
        /// is emptied first because BuildSelectableSearchImage fills it with the nodes whose layer
        /// the step reports as selected.
        /// </summary>
        private void AvailableImagesChanged(object sender, EventArgs eventArgs)
        {
            dispatcherService.Invoke(() =>
            {
                try
                {
                    OverviewImages.Clear();
                    previousSelectedImages.Clear();
                    foreach (var img in step.AvailableImages)
                    {
                        OverviewImages.Add(BuildSelectableSearchImage(img));
                    }

                    // Selections are applied only after every root is in OverviewImages, because
                    // SelectedChanged reads the whole tree from OverviewImages to build the list
                    // sent to the step.
                    foreach (var overview in previousSelectedImages)
                    {
                        overview.Selected = true;
                    }

                    NoLayers = OverviewImages.Count == 0;
                    CheckCanRun();
                }
                catch (System.Exception ex)
                {
                    var message = "Error trying to refresh available images in section finder step view model. See " +
                                  "logs for details.";
                    loggingService.Error(message, ex);
                    dialogService.ShowUnexpectedError(message, ex, true);
                }
            });
        }

        /// <summary>
        /// Builds the children first, each with this node as parent. It then records the node if
        /// the step already has its layer selected, and subscribes SelectedChanged so later checks
        /// update the step.
        /// </summary>
        private SelectableSearchImage BuildSelectableSearchImage(SearchImage inputImage, SelectableSearchImage parent = null)
        {
            var selectableImage = new SelectableSearchImage(inputImage.Layer, parent);

            if (inputImage.ChildSearchImages.Count > 0)
            {
                foreach (var childImage in inputImage.ChildSearchImages)
                {
                    selectableImage.ChildOverviewImages.Add(BuildSelectableSearchImage(childImage, selectableImage));
                }
            }

            if (step.IsLayerSelected(inputImage.Layer))
            {
                previousSelectedImages.Add(selectableImage);
            }

            selectableImage.SelectedChanged += SelectedChanged;

            return selectableImage;
        }

        /// <summary>
        /// Collects the selected layers across all roots and replaces the step's selection with
        /// them in a single call.
        /// </summary>
        private void SelectedChanged(object sender, EventArgs eventArgs)
        {
            var selectedLayers = new List<ILayer>();
            foreach (var overview in OverviewImages)
            {
                selectedLayers.AddRange(CheckChildImagesForSelected(overview));
            }

            step.UpdateSelected(selectedLayers);
            CheckCanRun();
        }

        /// <summary>
        /// A null Selected value counts as selected, and children are visited whatever the parent's
        /// state. Example: a parent with Selected null and two children, one true and one false,
        /// yields the parent's layer and the first child's layer.
        /// </summary>
        private List<ILayer> CheckChildImagesForSelected(SelectableSearchImage image)
        {
            var layers = new List<ILayer>();

            if (image.Selected == null || image.Selected.Value)
            {
                layers.Add(image.Layer);
            }

            foreach (var childImage in image.ChildOverviewImages)
            {
                layers.AddRange(CheckChildImagesForSelected(childImage));
            }

            return layers;
        }

        /// <summary>
        /// Starts from runnable and checks in priority order: the template, then available layers,
        /// then a selected layer. Only the first failing reason is stored. CannotRunReason holds a
        /// dotted key string and keeps its previous value when running is possible.
        /// </summary>
        private void CheckCanRun()
        {
            CanRun = true;
            if (SectionTemplateImage == null)
            {
                CannotRunReason = "SectionDefinitionStepView.No_Pattern_Image_Defined";
                CanRun = false;
            }
            else if (NoLayers)
            {
                CannotRunReason = "SectionDefinitionStepView.No_Image_Layers_Available";
                CanRun = false;
            }
            else if (!step.HasSelectedSearchImage())
            {
                CannotRunReason = "SectionDefinitionStepView.No_Image_Layers_Selected";
                CanRun = false;
            }
        }

        #endregion

        #region Private methods to implement commands

        /// <summary>
        /// Marks every node in every tree as selected and sends the full layer list to the step
        /// once.
        /// </summary>
        private void SelectAllSearchImages()
        {
            try
            {
                var selectedLayers = new List<ILayer>();
                foreach (var overview in OverviewImages)
                {
                    selectedLayers.AddRange(BuildSelectedList(overview));
                }

                step.UpdateSelected(selectedLayers);
                CheckCanRun();
            }
            catch (Exception ex)
            {
                const string message = "Error occurred trying to select all search images.";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }

        /// <summary>
        /// Unchecks every node, then sends an empty list so the step holds no selection.
        /// </summary>
        private void ClearAllSearchImages()
        {
            try
            {
                foreach (var overview in OverviewImages)
                {
                    UnselectAll(overview);
                }

                step.UpdateSelected(new List<ILayer>());
                CheckCanRun();
            }
            catch (Exception ex)
            {
                const string message = "Error occurred trying to clear all selected search images.";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }

        /// <summary>
        /// SelectedChanged is detached while Selected is set, so setting it here does not run the
        /// per-node handler; the caller sends one combined list instead. Layers are returned parent
        /// first, followed by each child subtree in order.
        /// </summary>
        private List<ILayer> BuildSelectedList(SelectableSearchImage searchImage)
        {
            var layers = new List<ILayer>();

            searchImage.SelectedChanged -= SelectedChanged;
            layers.Add(searchImage.Layer);
            searchImage.Selected = true;
            searchImage.SelectedChanged += SelectedChanged;

            foreach (var childOverviewImage in searchImage.ChildOverviewImages)
            {
                layers.AddRange(BuildSelectedList(childOverviewImage));
            }

            return layers;
        }

        /// <summary>
        /// Uses the same detach, set and reattach pattern as BuildSelectedList, recursing through
        /// all children.
        /// </summary>
        private void UnselectAll(SelectableSearchImage searchImage)
        {
            searchImage.SelectedChanged -= SelectedChanged;
            searchImage.Selected = false;
            searchImage.SelectedChanged += SelectedChanged;

            foreach (var childOverviewImage in searchImage.ChildOverviewImages)
            {
                UnselectAll(childOverviewImage);
            }
        }

        #endregion

        #region Local properties

        /// <summary>
        /// Filled during a tree rebuild with the nodes to check again, then cleared at the start of
        /// the next rebuild.
        /// </summary>
        private readonly List<SelectableSearchImage> previousSelectedImages = new List<SelectableSearchImage>();
        private string cannotRunReason = "Default";

        #endregion

        #region Local variables

        private readonly SectionDefinitionStep step;
        private readonly IDispatcherService dispatcherService;
        private readonly IDialogService dialogService;
        private readonly IATLoggingService loggingService;

        private bool noLayers;
        private bool canRun;

        #endregion
    }
}
