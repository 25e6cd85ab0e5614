/*
 * Keeps one current section and moves between the layers of its section group, or centres the view
 * on it. Every selection change or layer removal runs CurrentLayerChanged, which works in three
 * steps. It drops the current section if the layer manager no longer finds it, falls back to the
 * group's first layer, then follows the selection when that is a section or a tile layer belonging
 * to a section. RefreshState then re-raises the property notifications and the can-execute state
 * of the commands. The parameterless constructor resolves the same services from the ATServices
 * locator.
 */
using System;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public class SectionHopperViewModel : ViewModelBase
    {
        private readonly ISelectionService selectionService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IDialogService dialogService;
        private readonly IArrayTomoLayerHelper arrayTomoLayerHelper;
        private readonly IATLoggingService loggingService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        /// <summary>
        /// Null means there is nothing to navigate. All three commands are then disabled, and the
        /// displayed name is empty.
        /// </summary>
        private IAnnotationLayer currentSection;

        public bool CanJumpView => currentSection != null;
        public string CurrentSectionName => currentSection != null ? currentSection.DisplayName : "";
        public IMapsCommand SelectPreviousSectionCommand { get; }
        public IMapsCommand SelectNextSectionCommand { get; }
        public IMapsCommand BringSectionToViewCommand { get; }

        public SectionHopperViewModel()
            : this(ATServices.GetService<ISelectionService>(),
                ATServices.GetService<ILayersManagerService>(),
                ATServices.GetService<IDialogService>(),
                ATServices.GetService<IArrayTomoLayerHelper>(),
                ATServices.GetService<IATLoggingService>(),
                ATServices.GetService<IArrayTomoLayerTypeIdentifierService>())
        {
        }

        public SectionHopperViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService,
            IDialogService dialogService,
            IArrayTomoLayerHelper arrayTomoLayerHelper, IATLoggingService loggingService, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService)
        {
            this.selectionService = selectionService;
            this.layersManagerService = layersManagerService;
            this.dialogService = dialogService;
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            this.loggingService = loggingService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            SelectPreviousSectionCommand = new MapsCommand(_ => SelectPreviousSection(), CanSelectPreviousSection, nameof(SelectPreviousSectionCommand));
            SelectNextSectionCommand = new MapsCommand(_ => SelectNextSection(), CanSelectNextSection, nameof(SelectNextSectionCommand));
            BringSectionToViewCommand = new MapsCommand(_ => BringSectionToView(), CanBringSectionToView, nameof(BringSectionToViewCommand));

            selectionService.CurrentLayerChanged += CurrentLayerChanged;
            layersManagerService.LayerRemoved += CurrentLayerChanged;
        }

        private void CurrentLayerChanged(object sender, EventArgs eventArgs)
        {
            // A section that can no longer be found by its Guid is dropped before anything else
            // runs.
            if (currentSection != null && layersManagerService.FindLayer(currentSection.Guid) == null) //Undone the addition of a section
            {
                currentSection = null;
            }

            if (currentSection == null)
            {
                var currentSectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                if (currentSectionGroup != null && currentSectionGroup.Layers.Count != 0)
                {
                    // When the first layer is not an IAnnotationLayer, the cast yields null and no
                    // current section is set.
                    var firstSection = currentSectionGroup.Layers.FirstOrDefault() as IAnnotationLayer;
                    currentSection = firstSection;
                }
            }

            // The selection is only consulted once a current section exists, so a section selected
            // while none could be set is not adopted here.
            if (currentSection != null)
            {
                if (selectionService.CurrentLayer is IAnnotationLayer annotation && 
                    arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(annotation) == ArrayTomoLayerType.Section)
                {
                    currentSection = annotation;
                }
                else if (selectionService.CurrentLayer is ITileLayer tileLayer)
                {
                    // A selected tile layer moves the current section to the section containing
                    // it. If no section contains it, the current section stays as it is.
                    var section = arrayTomoLayerHelper.FindSectionThatHasTileLayer(tileLayer);
                    if (section != null)
                    {
                        currentSection = section;
                    }
                }
            }

            RefreshState();
        }

        private void SelectPreviousSection()
        {
            try
            {
                GotoSpot(false);
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to select the previous region.", ex);
            }
        }
        
        private void SelectNextSection()
        {
            try
            {
                GotoSpot(true);
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to select the next region.", ex);
            }
        }

        private void BringSectionToView()
        {
            try
            {
                if (currentSection != null)
                {
                    arrayTomoLayerHelper.CenterViewOnSection(currentSection);
                }
            }
            catch (Exception ex)
            {
                ReportAndShowError("Error occurred trying to bring the view to the current section.", ex);
            }
        }

        private bool CanSelectPreviousSection()
        {
            if (currentSection == null)
            {
                return false;
            }
            var sectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
            if (sectionGroup == null || sectionGroup.Layers.Count == 0)
            {
                return false;
            }
            // IndexOf gives -1 for a section not in the group, and 0 for the first one; both
            // disable Previous. For example, index 2 enables it, and stepping back goes to index
            // 1.
            var currentIndex = sectionGroup.Layers.IndexOf(currentSection);
            return currentIndex > 0;
        }

        private bool CanSelectNextSection()
        {
            if (currentSection == null)
            {
                return false;
            }
            var sectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
            if (sectionGroup == null || sectionGroup.Layers.Count == 0)
            {
                return false;
            }
            // Next stays enabled for every current section except the group's last layer.
            var lastOfGroup = sectionGroup.Layers.Last();
            return lastOfGroup != currentSection;
        }

        private bool CanBringSectionToView()
        {
            return currentSection != null;
        }

        /// <summary>
        /// The neighbour is looked up in the parent found by Guid, while the can-execute checks use
        /// CurrentSectionGroup. The index is only in range when the command's can-execute gate has
        /// held. For example, a section at index 3 moves to index 4 going forward and to index 2
        /// going back.
        /// </summary>
        private void GotoSpot(bool forward)
        {
            var dir = forward ? 1 : -1;
            var parent = layersManagerService.FindParent(currentSection.Guid);
            var newIndex = parent.Layers.IndexOf(currentSection) + dir;
            // The cast throws if the neighbouring layer is not an IAnnotationLayer. The calling
            // command's try block catches it.
            var newSection = (IAnnotationLayer)parent.Layers[newIndex];
            // The view is moved before currentSection is reassigned, because the helper receives
            // both the old and the new section.
            arrayTomoLayerHelper.MoveViewToSection(currentSection, newSection, false);
            currentSection = newSection;
            RefreshState();
        }

        /// <summary>
        /// The error is logged before the dialog is shown.
        /// </summary>
        private void ReportAndShowError(string message, Exception ex)
        {
            loggingService.Error(message, ex);
            dialogService.ShowUnexpectedError(message, ex, true);
        }

        /// <summary>
        /// Every value that depends on currentSection is re-announced, so the bindings and command
        /// buttons match the new section.
        /// </summary>
        private void RefreshState()
        {
            OnPropertyChanged(nameof(CanJumpView));
            SelectNextSectionCommand.RaiseCanExecuteChanged();
            SelectPreviousSectionCommand.RaiseCanExecuteChanged();
            BringSectionToViewCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(nameof(CurrentSectionName));
        }
    }
}
