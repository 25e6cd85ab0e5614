/*
 * Exposes how many layers of the current section group are not destroyed, as AvailableSections.
 * The count is recomputed on each current-layer change and each layer removal. The view model also
 * owns a section hopper view model built from the same services.
 */
using System;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public class SectionGroupViewModel : ViewModelBase
    {
        private readonly IArrayTomoLayerHelper arrayTomoLayerHelper;
        private int availableSections;

        public int AvailableSections
        {
            get => availableSections;
            set
            {
                if (availableSections != value)
                {
                    availableSections = value;
                    OnPropertyChanged(nameof(AvailableSections));
                }
            }
        }

        public SectionHopperViewModel SectionHopperViewModel { get; }

        public SectionGroupViewModel(IArrayTomoLayerHelper arrayTomoLayerHelper, ISelectionService selectionService,
            ILayersManagerService layersManagerService, IDialogService dialogService, IATLoggingService loggingService, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService)
        {
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            // Starts at 1 until the first event recomputes it from the group.
            this.AvailableSections = 1;
            SectionHopperViewModel = new SectionHopperViewModel(selectionService, layersManagerService, dialogService, arrayTomoLayerHelper, loggingService, arrayTomoLayerTypeIdentifierService);
            
            selectionService.CurrentLayerChanged += OnCurrentLayerChanged;
            // Removals use the same handler, so deleting a section updates the count even when the
            // selection does not change.
            layersManagerService.LayerRemoved += OnCurrentLayerChanged;
        }

        private void OnCurrentLayerChanged(object sender, EventArgs eventArgs)
        {
            var currentSectionGroup = arrayTomoLayerHelper.CurrentSectionGroup;
            // With no current section group, the previous count is kept.
            if (currentSectionGroup != null)
            {
                // Destroyed layers are left out. For example, a group of 5 layers with 2 destroyed
                // gives 3.
                AvailableSections = currentSectionGroup.Layers.Where(section => !section.IsDestroyed).ToList().Count;
            }
        }
    }
}
