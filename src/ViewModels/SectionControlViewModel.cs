/*
 * Mirrors the currently selected array-tomo section into bindable properties (section index,
 * rotation, lock state) and writes rotation edits back to that layer. Selection changes and
 * workflow-end events both run LayerSelectionChanged. That handler moves a single PropertyChanged
 * subscription onto the newly selected section, so rotation changes made elsewhere flow back into
 * SectionRotation. The SectionRotation setter pushes its value onto the selected layer, so
 * rotation moves both ways between this view model and the layer. The hopper view model is built
 * lazily from the same services.
 */
using System;
using System.ComponentModel;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public class SectionControlViewModel : ViewModelBase
    {
        /// <summary>
        /// The one section whose PropertyChanged this view model listens to. The handler is
        /// detached before this field is replaced.
        /// </summary>
        private IAnnotationLayer lastSelectedSection;
        private readonly ISelectionService selectionService;
        private readonly IArrayTomoLayerHelper arrayTomoHelper;
        private readonly IArrayTomoDataService arrayTomoDataService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IDialogService dialogService;
        private readonly IATLoggingService loggingService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        private bool isArrayTomoSection;
        private int sectionIndex;
        private Rendario.Applications.Perseus.Base.Types.Angle sectionRotation;
        private bool sectionLocked;
        private SectionHopperViewModel sectionHopperViewModel;

        public bool IsArrayTomoSection
        {
            get => isArrayTomoSection;
            set
            {
                if (isArrayTomoSection != value)
                {
                    isArrayTomoSection = value;
                    OnPropertyChanged(nameof(IsArrayTomoSection));
                }
            }
        }

        public int SectionIndex
        {
            get => sectionIndex;
            set
            {
                if (sectionIndex != value)
                {
                    sectionIndex = value;
                    OnPropertyChanged(nameof(SectionIndex));
                }
            }
        }

        /// <summary>
        /// This setter has no equality check. Every assignment writes back to the selected layer
        /// and raises a notification, including assignments that come from the layer's own change
        /// event.
        /// </summary>
        public Rendario.Applications.Perseus.Base.Types.Angle SectionRotation
        {
            get => sectionRotation;
            set
            {
                sectionRotation = value;
                TryUpdateSelectedSection();
                OnPropertyChanged(nameof(SectionRotation));
            }
        }

        public bool SectionLocked
        {
            get => sectionLocked;
            set
            {
                sectionLocked = value;
                OnPropertyChanged(nameof(SectionLocked));
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public SectionHopperViewModel SectionHopperViewModel => sectionHopperViewModel ??= new SectionHopperViewModel(selectionService, layersManagerService, dialogService, arrayTomoHelper, loggingService, arrayTomoLayerTypeIdentifierService);

        public SectionControlViewModel(
            ISelectionService selectionService,
            IArrayTomoLayerHelper arrayTomoHelper,
            IArrayTomoDataService arrayTomoDataService,
            IWorkflowService workflowService,
            IDialogService dialogService,
            ILayersManagerService layersManagerService, IATLoggingService loggingService, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService)
        {
            this.selectionService = selectionService;
            this.arrayTomoHelper = arrayTomoHelper;
            this.arrayTomoDataService = arrayTomoDataService;
            this.layersManagerService = layersManagerService;
            this.dialogService = dialogService;
            this.loggingService = loggingService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;

            this.selectionService.CurrentLayerChanged += LayerSelectionChanged;
            // The end of a workflow refreshes the state the same way a selection change does.
            workflowService.WorkflowEnded += LayerSelectionChanged;
        }

        private void LayerSelectionChanged(object sender, EventArgs eventArgs)
        {
            var layerType = arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(selectionService.CurrentLayer);
            // This is set before the section properties below. The SectionRotation assignment
            // relies on it being true so that its write-back reaches the layer.
            IsArrayTomoSection = layerType == ArrayTomoLayerType.Section;

            // When the selection is not a section, the other properties keep their old values and
            // the previous section keeps its handler.
            if (IsArrayTomoSection)
            {
                if (lastSelectedSection != null)
                {
                    lastSelectedSection.PropertyChanged -= SectionOnPropertyChanged;
                }

                // A selection typed as a section that is not an IAnnotationLayer leaves
                // lastSelectedSection null, and nothing is subscribed.
                lastSelectedSection = selectionService.CurrentLayer as IAnnotationLayer;
                if (lastSelectedSection != null)
                {
                    lastSelectedSection.PropertyChanged += SectionOnPropertyChanged;
                    SectionIndex = arrayTomoDataService.GetParameters(lastSelectedSection).SectionIndex;
                    // Assigning the layer's own rotation also writes it back to the same layer
                    // through TryUpdateSelectedSection.
                    SectionRotation = lastSelectedSection.Rotation;
                    // The section counts as locked when its permissions lack the TransformLayer
                    // flag.
                    SectionLocked = !lastSelectedSection.Permissions.HasFlag(LayerPermission.TransformLayer);
                }
            }
        }

        private void SectionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only rotation changes are relayed. Other property changes on the section are
            // ignored.
            if (e.PropertyName == nameof(IAnnotationLayer.Rotation))
            {
                if (sender is IAnnotationLayer section)
                {
                    SectionRotation = section.Rotation;
                }
            }
        }

        private void TryUpdateSelectedSection()
        {
            // The write-back happens only while the selection is an array-tomo section that is
            // also an IAnnotationLayer. Otherwise setting SectionRotation changes only the bound
            // value.
            if (IsArrayTomoSection && selectionService.CurrentLayer != null && selectionService.CurrentLayer is IAnnotationLayer)
            {
                (selectionService.CurrentLayer as IAnnotationLayer).Rotation = SectionRotation;
            }
        }
    }
}
