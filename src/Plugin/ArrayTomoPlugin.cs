/*
 * Serves as the MEF-exported entry point of the array tomography plugin: Initialize pulls host
 * services from the given locator, wraps file system and process access, and publishes selected
 * services through the static ATServices registry. When the plugin is Active it builds offline
 * services and components, and, if a connected microscope manager exists, also the online
 * services, UI controls, context menus and the six-step workflow; otherwise it subscribes to each
 * manager's IsConnectedChanged to build the online part later. Creation order matters because each
 * phase reads fields filled by the phase before it. The class also answers host queries for its
 * descriptor, its own services, its workflows and its dependencies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Rendario.Applications.Common.Services.PerformanceLoggingService;
using Rendario.Applications.Perseus.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Jobs;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow;
using Maps.Common.PerseusBase;
using Maps.Common.Services.Logging;
using Maps.Common.Utils;
using Maps.Common.Wpf.Controls.Primitives.Logging;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Data.Services.Annotations;
using Maps.Plugins.Data.Services.Notification;
using Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.ViewLookupService;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Plugins.Services;
using Perseus.Base.Types.DataTypes.Scan.Tilesets;
using SystemInterface.Diagnostics;
using SystemInterface.IO;
using SystemWrapper.Diagnostics;
using SystemWrapper.IO;
using IWorkflow = Maps.Plugins.Interfaces.Workflow.IWorkflow;
using MouseDragContextMenu = Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.MouseDragContextMenu;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Plugin
{
    /// <summary>
    /// InheritedExport makes MEF export this class, and any class derived from it, under the
    /// IPluginFactory contract.
    /// </summary>
    [InheritedExport(typeof(IPluginFactory))]
    public class ArrayTomoPlugin : IPluginFactory, IServiceLocator, IPluginDescriptor, IWorkflowFactory, IPluginDependencies
    {
        #region Private fields

        /// <summary>
        ///     The pluginList holds the plugin's services
        /// </summary>
        private readonly List<object> pluginList = new List<object>();

        /// <summary>
        /// Tab label that every layer-group and annotation control plugin created in
        /// InitializeOnlineComponents is registered under.
        /// </summary>
        private const string PluginTabName = "ARRAY TOMOGRAPHY";

        /// <summary>
        /// Created empty in Initialize and appended to only by CreateArrayTomoWorkflow, so it stays
        /// empty until the online components are built; GetWorkflows returns this same list
        /// instance.
        /// </summary>
        private IList<Maps.Plugins.Interfaces.Workflow.IWorkflow> arrayTomoWorkflows;

        /// <summary>
        /// Set once the IsConnectedChanged handler has built the online components, so later
        /// connection changes do not build them a second time.
        /// </summary>
        private bool initializedOnlineForPhenom;
        
        //Services
        private IViewerInteractionService viewerInteractionService;
        private IUIPopulationService uiService;
        private IDialogService dialogService;
        private IDialogFactoryService dialogFactoryService;
        private ILayersManagerService layersManagerService;
        private ISelectionService selectionService;
        private IImageProcessingService imageProcessingService;
        private IImageDataService imageDataService;
        private IDispatcherService dispatcherService;
        private IViewerSuspendService viewerSuspendService;
        private IApplicationHotKeysService applicationHotKeysService;
        private IViewerService viewerService;
        private IAcquisitionRequestService acquisitionRequestService;
        private IAcquisitionJobDirector acquisitionJobDirector;
        private IViewLookupService viewLookupService;
        private ILicenseService licenseService;
        private IAddJobEngineService addJobEngineService;
        private IApplicationService applicationService;
        private IProcessingJobDirector processingJobDirector;
        private IMenuPopulationService menuPopulationService;
        private IConfigurationService configurationService;
        private IStitchingService stitchingService;
        private IConfigurationProvider configurationProvider;
        private ITileLayerCreationService tileLayerCreationService;
        private ITileLayerCollectionSyncService tileLayerCollectionSyncService;
        private IJobQueueIsBusyService jobQueueIsBusyService;
        private IWorkflowService workflowService;
        private IProjectManagerService projectManagerService;
        private ISystemLockService systemLockService;
        /// <summary>
        /// The first connected microscope manager found during Initialize, or the one found again
        /// by the IsConnectedChanged handler; null while none is connected.
        /// </summary>
        private IMicroscopeManager activeMicroscopeManager;
        /// <summary>
        /// Tile layer manager whose PluginGuid matches the active microscope manager and which is
        /// user creatable; stays null when no such manager exists.
        /// </summary>
        private ITileLayerManager activeTileLayerManager;
        private IDirectory directoryWrap;
        private IPath pathWrap;
        private IFile fileWrap;
        private IProcess processWrap;

        //Services
        private IArrayTomoDataService arrayTomoDataService;
        private IAnnotationManager annotationManager;
        private IArrayTomoWorkflowStateService arrayTomoWorkflowStateService;
        private IArrayTomoLayerHelper arrayTomoLayerHelper;
        private ITileSetArrayService tileSetArrayService;
        private IArrayTomoLayerNameService arrayTomoLayerNameService;
        private IArrayTomoCleanUpService arrayTomoCleanUpService;
        private IArrayTomoLayerCreationService arrayTomoLayerCreationService;
        private ITileSetArrayCreationService tileSetArrayCreationService;
        /// <summary>
        /// Held as the concrete type and created with the online services; unlike most online
        /// services it is not registered with ATServices.
        /// </summary>
        private StitchAllTriggerService stitchAllTriggerService;
        private ILayerDeletionHelper layerDeletionHelper;
        private IATLoggingService loggingService;
        private IRefinementPositioningService refinementPositioningService;
        private ITileSetArraySelectionService tileSetArraySelectionService;
        private IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        private ISectionPreviewRegionCalculator sectionPreviewRegionCalculator;
        private ISectionPreviewTileSetCreator sectionPreviewTileSetCreator;
        private ISectionPreviewAcquisitionHandler sectionPreviewAcquisitionHandler;

        /// <summary>
        /// These two ids are returned from InitializationDependencies; PhenomPluginGuid is also
        /// compared against each microscope manager's PluginGuid in Initialize.
        /// </summary>
        private Guid SemPluginGuid = new Guid("{bb3b6396-7dbc-41da-810a-32b583f4d214}");
        private Guid PhenomPluginGuid = new Guid("{F72483FF-38BD-416F-99E7-3D083B8B8147}");

        #endregion Private fields

        #region Public Properties

        public static bool IsOnline { get; private set; }

        public void Initialize(IServiceLocator serviceFactory)
        {
            // Built first because nearly every service and view model created afterwards takes the
            // logging service as a constructor argument.
            loggingService = new ATLoggingService(serviceFactory.GetService<IPerformanceLoggingService>(),
                serviceFactory.GetService<ILoggingService>());
            
            viewerInteractionService =
                    serviceFactory.GetService<IViewerInteractionService>();
            uiService = serviceFactory.GetService<IUIPopulationService>();
            dialogService = serviceFactory.GetService<IDialogService>();
            dialogFactoryService = serviceFactory.GetService<IDialogFactoryService>();
            layersManagerService = serviceFactory.GetService<ILayersManagerService>();
            selectionService = serviceFactory.GetService<ISelectionService>();
            imageProcessingService = serviceFactory.GetService<IImageProcessingService>();
            imageDataService = serviceFactory.GetService<IImageDataService>();
            dispatcherService = serviceFactory.GetService<IDispatcherService>();
            viewerSuspendService = serviceFactory.GetService<IViewerSuspendService>();
            applicationHotKeysService = serviceFactory.GetService<IApplicationHotKeysService>();
            viewerService = serviceFactory.GetService<IViewerService>();
            acquisitionRequestService = serviceFactory.GetService<IAcquisitionRequestService>();
            acquisitionJobDirector = serviceFactory.GetService<IAcquisitionJobDirector>();
            viewLookupService = serviceFactory.GetService<IViewLookupService>();
            licenseService = serviceFactory.GetService<ILicenseService>();
            addJobEngineService = serviceFactory.GetService<IAddJobEngineService>();
            applicationService = serviceFactory.GetService<IApplicationService>();
            processingJobDirector = serviceFactory.GetService<IProcessingJobDirector>();
            menuPopulationService = serviceFactory.GetService<IMenuPopulationService>();
            configurationService = serviceFactory.GetService<IConfigurationService>();
            stitchingService = serviceFactory.GetService<IStitchingService>();
            configurationProvider = serviceFactory.GetService<IConfigurationProvider>();
            tileLayerCreationService = serviceFactory.GetService<ITileLayerCreationService>();
            tileLayerCollectionSyncService = serviceFactory.GetService<ITileLayerCollectionSyncService>();
            jobQueueIsBusyService = serviceFactory.GetService<IJobQueueIsBusyService>();
            workflowService = serviceFactory.GetService<IWorkflowService>();
            projectManagerService = serviceFactory.GetService<IProjectManagerService>();
            systemLockService = serviceFactory.GetService<ISystemLockService>();

            // The registrations take lambdas that read the field each time they are resolved, so a
            // field reassigned later (as the IsConnectedChanged handler does) is what callers of
            // ATServices receive.
            ATServices.RegisterService<IATLoggingService>(() => loggingService);
            ATServices.RegisterService<IDialogService>(() => dialogService);
            ATServices.RegisterService<IDialogFactoryService>(() => dialogFactoryService);
            ATServices.RegisterService<ILicenseService>(() => licenseService);
            ATServices.RegisterService<ISelectionService>(() => selectionService);
            ATServices.RegisterService<IStitchingService>(() => stitchingService);
            ATServices.RegisterService<IApplicationService>(() => applicationService);
            ATServices.RegisterService<ILayersManagerService>(() => layersManagerService);


            // File system and process access go through these wrapper interfaces, and the same
            // instances are handed to every component that needs them.
            directoryWrap = new DirectoryWrap();
            pathWrap = new PathWrap();
            fileWrap = new FileWrap();
            processWrap = new ProcessWrap();

            // Must exist before any call to CreateArrayTomoWorkflow, which adds to it.
            arrayTomoWorkflows = new List<IWorkflow>();

            // Registered before CreateOfflineArrayTomoServices, which hands configurationProvider
            // to ArrayTomoDataService.
            configurationProvider.Register(PluginGuidHolder.Guid, "ArrayTomo");
            
            // FirstOrDefault yields null when no manager reports IsConnected, which decides below
            // whether online components are built now or deferred to a connection event.
            activeMicroscopeManager = serviceFactory.GetServices<IMicroscopeManager>()
                .FirstOrDefault(m => m.IsConnected);
            // Registered even when null; because the lambda reads the field, resolvers see the
            // manager assigned later by the connection handler.
            ATServices.RegisterService<IMicroscopeManager>(() => activeMicroscopeManager);
            
            if (activeMicroscopeManager != null)
            {
                // Only searched when a microscope is connected, since the match depends on that
                // manager's PluginGuid.
                activeTileLayerManager = serviceFactory.GetServices<ITileLayerManager>()
                    .FirstOrDefault(manager =>
                        manager.PluginGuid == activeMicroscopeManager.PluginGuid && manager.IsUserCreatable);
            }
            else
            {
                // No microscope is connected yet, so each manager gets a handler that builds the
                // online part once its connection state changes.
                foreach (var microManager in serviceFactory.GetServices<IMicroscopeManager>())
                {
                    // This return leaves Initialize entirely, not just the loop: managers
                    // enumerated earlier keep their handlers, later ones get none, and the Active
                    // branch below is skipped, so no offline services or components are created
                    // either.
                    if (microManager.PluginGuid == PhenomPluginGuid && !licenseService.IsInternal)
                        return;

                    // The handler runs on every connection change of this manager and captures
                    // serviceFactory so it can query the locator again later.
                    microManager.IsConnectedChanged += (o, e) =>
                    {
                        // Skips the rebuild once it has happened and whenever the license or
                        // plugin manager state makes the plugin inactive.
                        if (initializedOnlineForPhenom || !Active) return;

                        //Need to re-fetch the microscope manager and tile layer manager to get the actual 
                        //IScanningElectronMicroscope for Phenom
                        activeMicroscopeManager = serviceFactory.GetServices<IMicroscopeManager>()
                            .FirstOrDefault(m => m.IsConnected);
                    
                        // Relies on the re-fetched activeMicroscopeManager, because the matching
                        // uses its PluginGuid.
                        activeTileLayerManager = serviceFactory.GetServices<ITileLayerManager>()
                            .FirstOrDefault(manager =>
                                manager.PluginGuid == activeMicroscopeManager.PluginGuid &&
                                manager.IsUserCreatable);

                        // Same online sequence as in Initialize: services first, then components,
                        // which read those service fields; the offline services they depend on
                        // come from Initialize's Active branch.
                        CreateOnlineArrayTomographyServices();

                        InitializeOnlineComponents();
                        // InitializeOnlineComponents has just called CreateArrayTomoWorkflow,
                        // which appended the workflow; because the list was empty before, that
                        // workflow is at index 0, and it is handed to the workflow service
                        // directly since the host's earlier GetWorkflows call saw an empty list.
                        workflowService.AddWorkflow(arrayTomoWorkflows[0]);
                        initializedOnlineForPhenom = true;

                    };
                }
            }

            // Example: licensed and online but with no connected microscope, only the offline
            // services and components are built here, and the workflow list stays empty until a
            // connection event.
            if (Active)
            {
                // Offline services come first because the offline components and the online
                // services both read fields this method fills, such as
                // tileSetArraySelectionService and arrayTomoLayerTypeIdentifierService.
                CreateOfflineArrayTomoServices();
                InitializeOfflineComponents();

                if (activeMicroscopeManager != null)
                {
                    // Online services must exist before InitializeOnlineComponents, which passes
                    // their fields into view models and the workflow.
                    CreateOnlineArrayTomographyServices();
                    InitializeOnlineComponents();
                }
                
            }

        }

        /// <summary>
        /// Needs CreateOnlineArrayTomographyServices to have run, because every view model here
        /// takes fields that method assigns.
        /// </summary>
        private void InitializeOnlineComponents()
        {
            loggingService.Info("Loading online array tomography components");

            // A single view-model instance is shared by every context menu the
            // AreaSelectionContextMenu addon creates below.
            var mouseDragContextMenuViewModel = new MouseDragContextMenuViewModel(
                dialogService, 
                applicationService, 
                viewerService, 
                activeTileLayerManager,
                tileSetArrayCreationService, 
                activeMicroscopeManager,
                loggingService
                );

            // The same instance is used by the tile-set array control, the layer-group context
            // menu and the create-tile-sets step view model, so all three share state.
            var tileSetArrayControlViewModel = new TileSetArrayControlViewModel(dialogService, dialogFactoryService,
                selectionService,
                arrayTomoLayerHelper,
                tileSetArrayService,
                tileSetArrayCreationService,
                applicationService,
                arrayTomoDataService,
                processingJobDirector,
                arrayTomoLayerTypeIdentifierService,
                tileSetArraySelectionService,
                processWrap, 
                pathWrap, 
                directoryWrap,
                acquisitionJobDirector,
                layersManagerService,
                arrayTomoLayerCreationService,
                layerDeletionHelper,
                loggingService);

            var tileSetArrayControl = new TileSetArrayControl()
            {
                DataContext = tileSetArrayControlViewModel
            };

            var sectionControl = new SectionControl()
            {
                DataContext = new SectionControlViewModel(selectionService, arrayTomoLayerHelper, arrayTomoDataService, workflowService, dialogService, layersManagerService, loggingService, arrayTomoLayerTypeIdentifierService)
            };

            var sectionGroupControl = new SectionGroupControl()
            {
                DataContext = new SectionGroupViewModel(arrayTomoLayerHelper,
                    selectionService,
                    layersManagerService,
                    dialogService,
                    loggingService, 
                    arrayTomoLayerTypeIdentifierService)
            };
            
            // Control plugins wrap each control with the tab name; the two layer-group variants
            // also get the type identifier service.
            var tileSetArrayLayerGroupControlPlugin =
                new TileSetArrayLayerGroupControlPlugin(PluginTabName, tileSetArrayControl, arrayTomoLayerTypeIdentifierService);
            
            var sectionLayerGroupControlPlugin = new SectionLayerGroupControlPlugin(PluginTabName, sectionGroupControl, arrayTomoLayerTypeIdentifierService);

            var annotationLayerControlPlugin =
                new AnnotationLayerControlPlugin(PluginTabName, sectionControl);
                
            // Controls are added in this order: tile-set array group, annotation layer, then
            // section group.
            uiService.AddControl(tileSetArrayLayerGroupControlPlugin);
            uiService.AddControl(annotationLayerControlPlugin);
            uiService.AddControl(sectionLayerGroupControlPlugin);

            // Built after the controls because the create-tile-sets step view model reuses
            // tileSetArrayControlViewModel.
            CreateArrayTomoWorkflow(tileSetArrayControlViewModel);

            // Registers a job engine built with its own OpenCV instance plus the directory and
            // path wrappers.
            addJobEngineService.AddJobEngine(new StitchAllAdjustmentJobEngine(new Maps.Common.OpenCV.OpenCV(), directoryWrap, pathWrap, loggingService));
            
            // The addon factory creates a new menu for each request, but all of them bind to the
            // shared tile-set array view model.
            menuPopulationService.RegisterMenuAddon("layerTreeLayerGroupContextMenu",
                PluginGuidHolder.Guid, id => new LayerTreeLayerGroupContextMenu{DataContext = tileSetArrayControlViewModel});

            menuPopulationService.RegisterMenuAddon("AreaSelectionContextMenu",
                PluginGuidHolder.Guid, id => new MouseDragContextMenu { DataContext = mouseDragContextMenuViewModel });
            
        }

        /// <summary>
        /// Registers the stitch-all settings view, a stitch-all context menu and the layer icon
        /// provider; these work without a connected microscope.
        /// </summary>
        private void InitializeOfflineComponents()
        {
            loggingService.Info("Loading offline array tomography components");

            // Lets the view lookup service map StitchAllSettingsDialogViewModel to a new
            // StitchAllSettingsView each time one is requested.
            viewLookupService.RegisterView<StitchAllSettingsDialogViewModel>(() => new StitchAllSettingsView());

            // Registered under the same menu key that InitializeOnlineComponents uses, so when
            // online both addons attach to that menu; each request here builds a new view model as
            // well as a new view.
            menuPopulationService.RegisterMenuAddon("layerTreeLayerGroupContextMenu", PluginGuidHolder.Guid,
                id => new StitchAllMenuView
                {
                    DataContext = new StitchAllViewModel(dialogService, licenseService, selectionService, stitchingService, applicationService, tileSetArraySelectionService, loggingService)
                });

            // Stored in pluginList, so it is what GetService and GetServices can return to the
            // host.
            var iconProvider = new ArrayTomoLayerIconProvider(arrayTomoLayerTypeIdentifierService);
            pluginList.Add(iconProvider);

        }

        /// <summary>
        /// Builds the workflow manager, its six steps in execution order, a view model, view and
        /// container control per step, and finally appends the manager to arrayTomoWorkflows.
        /// </summary>
        private void CreateArrayTomoWorkflow(TileSetArrayControlViewModel tilesetArrayControlVm)
        {
            // Workflow Manager and IWorkflowSteps
            var workflowManager = new ArrayTomoWorkflow(viewerInteractionService, workflowService,
                layersManagerService,
                arrayTomoLayerHelper, arrayTomoWorkflowStateService, arrayTomoCleanUpService,
                dialogService,  layerDeletionHelper);

            // The refinement collaborators are assembled into a factory that the refinement step
            // uses; the annotation handler factory needs the workflow manager, which is why they
            // are built here and not with the other services.
            var cutoutRegionCalculatorFactory = new RefinementCutoutRegionCalculatorFactory();
            var refinementImageMatcher = new RefinementImageMatcher(imageProcessingService);
            var imageGenerator = new RefinementImageGenerator(fileWrap, dispatcherService, viewerService, activeMicroscopeManager);
            var refinementFactory = new SectionRefinementFactory(
                new RefinementAnnotationHandlerFactory(workflowManager, selectionService, refinementPositioningService,
                    layersManagerService, annotationManager, arrayTomoLayerCreationService),
                refinementImageMatcher,
                cutoutRegionCalculatorFactory,
                imageGenerator,
                fileWrap,
                pathWrap,
                directoryWrap
            );
            

            var sectionDefinitionStep = new SectionDefinitionStep(workflowManager,
                viewerInteractionService,
                arrayTomoLayerCreationService, activeMicroscopeManager, annotationManager, selectionService,
                imageProcessingService, layersManagerService, arrayTomoLayerHelper, applicationHotKeysService, dispatcherService,
                dialogService, dialogFactoryService, arrayTomoCleanUpService, loggingService);

            var orderSectionsStep = new OrderSectionsStep(viewerInteractionService, selectionService,
                layersManagerService, viewerSuspendService, activeMicroscopeManager, arrayTomoLayerTypeIdentifierService,
                workflowManager,
                arrayTomoLayerHelper, dialogService, dialogFactoryService, arrayTomoCleanUpService, applicationHotKeysService, loggingService);
            
            
            // Assigned to a field here rather than in CreateOnlineArrayTomographyServices because
            // it needs the workflow manager built just above.
            sectionPreviewAcquisitionHandler = new SectionPreviewAcquisitionHandler(workflowManager, acquisitionRequestService, acquisitionJobDirector, layersManagerService);

            var sectionPreviewStep = new SectionPreviewStep(sectionPreviewRegionCalculator,
                sectionPreviewTileSetCreator,
                sectionPreviewAcquisitionHandler,
                layerDeletionHelper,
                layersManagerService,
                selectionService, acquisitionJobDirector, activeMicroscopeManager, arrayTomoLayerCreationService,
                arrayTomoWorkflowStateService,
                viewerService, workflowManager, arrayTomoLayerHelper, dialogService, dialogFactoryService,
                arrayTomoCleanUpService, loggingService);

            var sectionRefinementStep = new SectionRefinementStep(workflowManager, refinementFactory, viewerInteractionService, layersManagerService,
                imageDataService, dispatcherService, arrayTomoLayerTypeIdentifierService, arrayTomoLayerHelper,
                dialogService, dialogFactoryService, arrayTomoCleanUpService, selectionService, loggingService, refinementPositioningService, activeMicroscopeManager);

            var createTilesetArraysStep = new CreateTileSetArraysStep(layersManagerService, activeMicroscopeManager,
                activeTileLayerManager, tileSetArrayCreationService, arrayTomoLayerTypeIdentifierService, workflowManager, arrayTomoLayerHelper,
                dialogService, dialogFactoryService, arrayTomoCleanUpService, loggingService);

            var acquireTilesetArraysStep = new AcquireTileSetsStep(workflowManager, acquisitionRequestService,
                dispatcherService, acquisitionJobDirector, layersManagerService, projectManagerService,
                arrayTomoDataService, arrayTomoLayerTypeIdentifierService, activeMicroscopeManager, arrayTomoLayerHelper, dialogService, dialogFactoryService,
                arrayTomoCleanUpService, loggingService);

            // List order is the workflow order: define sections, order them, preview, refine,
            // create tile-set arrays, then acquire.
            workflowManager.Steps = new List<IWorkflowStep>
            {
                sectionDefinitionStep,
                orderSectionsStep,
                sectionPreviewStep,
                sectionRefinementStep,
                createTilesetArraysStep,
                acquireTilesetArraysStep,
            };

            // Workflow ViewModels and views
            var sectionDefVm = new SectionDefinitionStepViewModel(sectionDefinitionStep, dispatcherService, dialogService,
                viewLookupService, loggingService);
            var orderSectionsVm = new OrderSectionsStepViewModel(orderSectionsStep, dispatcherService, arrayTomoLayerHelper,
                dialogService, loggingService);
            var sectionPreviewVm = new SectionPreviewStepViewModel(sectionPreviewStep, systemLockService);
            var sectionRefinementVm = new SectionRefinementStepViewModel(sectionRefinementStep);

            // Takes the shared tile-set array control view model passed in by
            // InitializeOnlineComponents.
            var createTileSetsVm = new CreateTileSetsViewModel(createTilesetArraysStep,
                tilesetArrayControlVm);
            var acquireTileSetArraysVm = new AcquireTileSetArraysViewModel(acquireTilesetArraysStep);

            var sectionDefView = new SectionDefinitionStepView() {DataContext = sectionDefVm};
            var orderSectionsView = new OrderSectionsStepView() { DataContext = orderSectionsVm };
            var sectionPreviewView = new SectionPreviewStepView() { DataContext = sectionPreviewVm };
            var refinementView = new SectionRefinementStepView() { DataContext = sectionRefinementVm };

            var createTileSetLayersView = new CreateTileSetsStepView()
            {
                DataContext = createTileSetsVm
            };

            var acquireTileSetView = new AcquireTileSetArraysStepView()
            {
                DataContext = acquireTileSetArraysVm
            };


            // Each container pairs a step with its view so the UI can show the view for that step.
            var sectionDefStepControl = new WorkflowStepControlContainer(sectionDefinitionStep, sectionDefView);
            var orderSectionsStepControl = new WorkflowStepControlContainer(orderSectionsStep, orderSectionsView);
            var sectionPreviewStepControl = new WorkflowStepControlContainer(sectionPreviewStep, sectionPreviewView);
            var refinementStepControl = new WorkflowStepControlContainer(sectionRefinementStep, refinementView);
            var createTilesetArraysStepControl = new WorkflowStepControlContainer(createTilesetArraysStep, createTileSetLayersView);
            var acquireTilesetArraysStepControl = new WorkflowStepControlContainer(acquireTilesetArraysStep, acquireTileSetView);


            // Added in the same order as workflowManager.Steps.
            uiService.AddControl(sectionDefStepControl);
            uiService.AddControl(orderSectionsStepControl);
            uiService.AddControl(sectionPreviewStepControl);
            uiService.AddControl(refinementStepControl);
            uiService.AddControl(createTilesetArraysStepControl);
            uiService.AddControl(acquireTilesetArraysStepControl);
            
            // Each call appends a new workflow; the IsConnectedChanged handler depends on this
            // being the first one.
            arrayTomoWorkflows.Add(workflowManager);
        }

        /// <summary>
        /// Creates services that need no microscope; CreateOnlineArrayTomographyServices and both
        /// component initializers read the fields set here, so this must run first.
        /// </summary>
        private void CreateOfflineArrayTomoServices()
        {
            layerDeletionHelper = new LayerDeletionHelper(layersManagerService, loggingService);
            arrayTomoDataService = new ArrayTomoDataService(configurationProvider);
            annotationManager = new AnnotationManager();
            refinementPositioningService = new RefinementPositioningService();
            arrayTomoWorkflowStateService = new ArrayTomoWorkflowStateService(arrayTomoDataService, layersManagerService, loggingService);
            // Depends on arrayTomoDataService, and is in turn needed by
            // tileSetArraySelectionService on the next line.
            arrayTomoLayerTypeIdentifierService = new ArrayTomoLayerTypeIdentifierService(arrayTomoDataService, layersManagerService, applicationService);
            tileSetArraySelectionService = new TileSetArraySelectionService(arrayTomoLayerTypeIdentifierService, selectionService);

            ATServices.RegisterService<IAnnotationManager>(() => annotationManager);
            ATServices.RegisterService<IArrayTomoLayerTypeIdentifierService>(() => arrayTomoLayerTypeIdentifierService);
            ATServices.RegisterService<ITileSetArraySelectionService>(() => tileSetArraySelectionService);
        }
        
        /// <summary>
        /// Builds the microscope-dependent services; construction order follows constructor
        /// dependencies, e.g. the name service before clean-up, and both before layer creation.
        /// </summary>
        private void CreateOnlineArrayTomographyServices()
        {
            // True on the Initialize path, which only calls this with a manager; on the handler
            // path it reflects whatever the re-fetch found.
            var isOnline = activeMicroscopeManager != null;
            
            // The helper is created first but only completed by SetupWithATServices below, because
            // the services built in between take the helper and the helper in turn needs them.
            var layerHelper = new ArrayTomoLayerHelper(arrayTomoDataService, activeMicroscopeManager,
                layersManagerService, viewerService, applicationService, dialogService, arrayTomoLayerTypeIdentifierService);

            tileSetArrayService = new TileSetArrayService(selectionService, layersManagerService,
                applicationService, acquisitionJobDirector, acquisitionRequestService,
                tileLayerCollectionSyncService, layerHelper, dialogService, loggingService, arrayTomoLayerTypeIdentifierService,
                tileSetArraySelectionService, isOnline);

            arrayTomoLayerNameService = new ArrayTomoLayerNameService(jobQueueIsBusyService,
                layerHelper, arrayTomoDataService, arrayTomoLayerTypeIdentifierService, isOnline);

            arrayTomoCleanUpService = new ArrayTomoCleanUpService(dialogService, layersManagerService,
                dispatcherService, arrayTomoDataService,arrayTomoLayerNameService, layerHelper, arrayTomoWorkflowStateService,layerDeletionHelper,loggingService);
            
            arrayTomoLayerCreationService = new ArrayTomoLayerCreationService(arrayTomoDataService, layerHelper, arrayTomoLayerNameService,
                arrayTomoCleanUpService, layersManagerService, tileLayerCreationService);

            // Shared by the section preview step and by TileSetArrayCreationService, which takes
            // it below.
            sectionPreviewRegionCalculator =
                new SectionPreviewRegionCalculator(layerHelper, activeMicroscopeManager);


            sectionPreviewTileSetCreator = new SectionPreviewTileSetCreator(activeMicroscopeManager,
                layersManagerService,
                arrayTomoLayerNameService,
                activeTileLayerManager
                , dialogService, arrayTomoLayerCreationService);

            tileSetArrayCreationService = new TileSetArrayCreationService(sectionPreviewRegionCalculator,
                dialogService,
                selectionService,
                dispatcherService,
                layerHelper,
                arrayTomoLayerCreationService,
                activeTileLayerManager,
                activeMicroscopeManager,
                tileSetArrayService, 
                layerDeletionHelper,
                loggingService);

            stitchAllTriggerService = new StitchAllTriggerService(acquisitionJobDirector, stitchingService, arrayTomoLayerTypeIdentifierService, layersManagerService, arrayTomoDataService, configurationService, pathWrap, directoryWrap);

            // Closes the two-way dependency: the helper receives the name, clean-up, layer
            // creation and tile-set array services that were built with it.
            layerHelper.SetupWithATServices(arrayTomoLayerNameService, arrayTomoCleanUpService, arrayTomoLayerCreationService, tileSetArrayService);

            // The field is set only after setup, so ATServices and the components never resolve a
            // partly wired helper.
            arrayTomoLayerHelper = layerHelper;

            ATServices.RegisterService<IArrayTomoLayerHelper>(() => arrayTomoLayerHelper);
            ATServices.RegisterService<IArrayTomoCleanUpService>(() => arrayTomoCleanUpService);
            ATServices.RegisterService<IArrayTomoLayerCreationService>(() => arrayTomoLayerCreationService);
        }

        #endregion Public Properties

        #region Plugin Info

        public string DisplayName
        {
            get { return "Array Tomography"; }
        }

        public Version Version
        {
            // Reports the version of the assembly that contains this plugin code.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public Guid PluginGuid
        {
            get { return PluginGuidHolder.Guid; }
        }

        public IApplicationState DefaultState
        {
            get { return null; }
        }

        public void Close()
        {
        }

        /// <summary>
        /// Evaluated on every access: true only when the PerseusBase license is activated and
        /// ArrayTomoPluginManager.Online is set; needs licenseService, so it cannot be read before
        /// Initialize.
        /// </summary>
        public bool Active
        {
            get
            {
                return
                    licenseService.GetLicense(LicenseOptionName.PerseusBase).IsActivated &&
                    ArrayTomoPluginManager.Online;
            }
        }

        /// <summary>
        /// Returns the first pluginList entry assignable to T, or null when none matches; until
        /// InitializeOfflineComponents runs the list is empty.
        /// </summary>
        public T GetService<T>() where T : class
        {
            return pluginList.Where(el => el is T).Cast<T>().FirstOrDefault();
        }

        /// <summary>
        /// Returns a new list, so callers cannot change pluginList through it.
        /// </summary>
        public IEnumerable<T> GetServices<T>() where T : class
        {
            var result = new List<T>();
            result.AddRange(from element in pluginList where element is T select element as T);
            return result;
        }

        /// <summary>
        /// Returns the live list: workflows added to it later appear to anyone holding it, but the
        /// connection handler also hands its workflow to the workflow service directly.
        /// </summary>
        public IList<IWorkflow> GetWorkflows()
        {
            return this.arrayTomoWorkflows;
        }

        public void InitializeWorkflows(IWorkflowCreator creator)
        {
        }

        public IList<Guid> PluginDependencies
        {
            get { return new List<Guid>(); }

        }

        /// <summary>
        /// The set is recomputed on each read from the operating system name.
        /// </summary>
        public IList<Guid> InitializationDependencies
        {
            get
            {
                // Example: on an OS whose friendly name contains "Microsoft Windows 7" only
                // SemPluginGuid is returned; on any other OS both SemPluginGuid and
                // PhenomPluginGuid are returned.
                if (!SystemInfo.GetOSFriendlyName().Contains("Microsoft Windows 7"))
                {
                    return new List<Guid>()
                    {
                        SemPluginGuid,
                        PhenomPluginGuid
                    };
                }
                else
                {
                    return new List<Guid>()
                    {
                        SemPluginGuid,
                    };
                }
                
            }
        }

        #endregion Plugin Info
    }
}
