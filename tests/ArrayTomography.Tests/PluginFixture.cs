/*
 * Builds one complete object graph of the array tomography plug-in for a single test. Host-level
 * services come first as field initializers, then the constructor wires the services that need
 * other instances, then builds the plug-in's own services in dependency order. Every service
 * receives the same shared instances (Layers, Selection, Dialogs, AcquisitionJobDirector and so
 * on), so a test can drive one service and observe the effect through the fixture's public fields.
 * CreateWorkflow and CreateTileSetArrayControlViewModel build further objects from that graph on
 * demand, and only after the constructor has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Maps.Common.PerseusBase;
using Maps.Common.PluginHelpers;
using Maps.Common.Wpf.Controls.Primitives.Logging;
using Maps.Plugins.Data.Services.Annotations;
using Maps.Plugins.Data.Services.Notification;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Plugins.Services;
using Maps.Plugins.Services.Layers;
using Maps.Plugins.Services.UI;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels;
using SystemWrapper.Diagnostics;
using SystemWrapper.IO;

// The plug-in's clean-up service and the stand-in job directors work on timers and the thread pool: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ArrayTomography.Tests
{
    /// <summary>
    /// The plug-in on the stand-in host: the host's services, then the plug-in's own services built exactly as
    /// ArrayTomoPlugin.CreateOfflineArrayTomoServices and CreateOnlineArrayTomographyServices build them (the licence
    /// check of ArrayTomoPlugin.Active stays in force: the tests begin behind it). A new one for each test.
    /// </summary>
    public class PluginFixture
    {
        // The host's services (stand-ins).
        public readonly LayersManagerService Layers = new LayersManagerService();
        /// <summary>
        /// Assigned in the constructor rather than inline because it needs Layers, and a C# field
        /// initializer cannot read another instance field; the same applies to the other readonly
        /// fields left without an initializer.
        /// </summary>
        public readonly SelectionService Selection;
        /// <summary>
        /// One dialog service object is handed to constructors that take two dialog-related
        /// parameters, so both roles share one script.
        /// </summary>
        public readonly ScriptedDialogService Dialogs = new ScriptedDialogService();
        public readonly ImmediateDispatcherService Dispatcher = new ImmediateDispatcherService();
        public readonly InMemoryApplicationService Application = new InMemoryApplicationService();
        public readonly InMemoryViewerService Viewer = new InMemoryViewerService();
        public readonly InMemoryViewerInteractionService ViewerInteraction = new InMemoryViewerInteractionService();
        public readonly RecordingViewerSuspendService ViewerSuspend = new RecordingViewerSuspendService();
        public readonly InMemoryHotKeysService HotKeys = new InMemoryHotKeysService();
        public readonly InMemoryWorkflowService WorkflowService = new InMemoryWorkflowService();
        public readonly InMemoryViewLookupService ViewLookup = new InMemoryViewLookupService();
        public readonly InMemorySystemLockService SystemLock = new InMemorySystemLockService();
        public readonly InMemoryConfigurationService Configuration = new InMemoryConfigurationService();
        public readonly RecordingConfigurationProvider ConfigurationProvider;
        public readonly RefusingLicenseService License = new RefusingLicenseService();
        public readonly MemoryLoggingService Log = new MemoryLoggingService();
        /// <summary>
        /// A single director instance is shared by the request service, the busy check, the tile
        /// set array service, the stitch trigger, the workflow steps and the view model, so job
        /// state queued through one is seen by all of them.
        /// </summary>
        public readonly AcquisitionJobDirector AcquisitionJobDirector = new AcquisitionJobDirector();
        public readonly AcquisitionRequestService AcquisitionRequests;
        public readonly JobEngineService JobEngines = new JobEngineService();
        public readonly ProcessingJobDirector ProcessingJobDirector;
        public readonly JobQueueIsBusyService JobQueueIsBusy;
        public readonly StitchingService Stitching;
        public readonly ImageProcessingService ImageProcessing = new ImageProcessingService();
        public readonly ImageDataService ImageData;
        public readonly TileLayerCreationService TileLayerCreation;
        public readonly TileLayerCollectionSyncService TileLayerCollectionSync = new TileLayerCollectionSyncService();
        /// <summary>
        /// Created already connected, with a fresh GUID per fixture; TileLayerManager is later
        /// bound to this same object and to its PluginGuid.
        /// </summary>
        public readonly MicroscopeManager Microscope = new MicroscopeManager(Guid.NewGuid()) { IsConnected = true };
        public readonly TileLayerManager TileLayerManager;
        public readonly DirectoryWrap DirectoryWrap = new DirectoryWrap();
        public readonly PathWrap PathWrap = new PathWrap();
        public readonly FileWrap FileWrap = new FileWrap();
        public readonly ProcessWrap ProcessWrap = new ProcessWrap();
        /// <summary>
        /// Unique per fixture: the system temp path plus "at-tests-" and a GUID in "N" format,
        /// which is 32 hex digits with no hyphens. It is both the current project's folder and the
        /// configuration provider's root, so tests do not share files.
        /// </summary>
        public readonly string TempFolder = Path.Combine(Path.GetTempPath(), "at-tests-" + Guid.NewGuid().ToString("N"));

        // The plug-in's services, named as ArrayTomoPlugin names them.
        public readonly IATLoggingService LoggingService;
        public readonly ILayerDeletionHelper LayerDeletionHelper;
        public readonly IArrayTomoDataService ArrayTomoDataService;
        public readonly IAnnotationManager AnnotationManager;
        public readonly IRefinementPositioningService RefinementPositioningService;
        public readonly IArrayTomoWorkflowStateService ArrayTomoWorkflowStateService;
        public readonly IArrayTomoLayerTypeIdentifierService ArrayTomoLayerTypeIdentifierService;
        public readonly ITileSetArraySelectionService TileSetArraySelectionService;
        public readonly ArrayTomoLayerHelper ArrayTomoLayerHelper;
        public readonly ITileSetArrayService TileSetArrayService;
        public readonly IArrayTomoLayerNameService ArrayTomoLayerNameService;
        public readonly IArrayTomoCleanUpService ArrayTomoCleanUpService;
        public readonly IArrayTomoLayerCreationService ArrayTomoLayerCreationService;
        public readonly ISectionPreviewRegionCalculator SectionPreviewRegionCalculator;
        public readonly ISectionPreviewTileSetCreator SectionPreviewTileSetCreator;
        public readonly ITileSetArrayCreationService TileSetArrayCreationService;
        public readonly StitchAllTriggerService StitchAllTriggerService;

        /// <summary>
        /// The order of statements matters, because each service can only be given instances that
        /// already exist. Host services that depend on each other come first, then the project and
        /// plug-in registration, then the plug-in services, and finally the layer helper's deferred
        /// setup.
        /// </summary>
        public PluginFixture()
        {
            Selection = new SelectionService(Layers);
            ConfigurationProvider = new RecordingConfigurationProvider(TempFolder);
            AcquisitionRequests = new AcquisitionRequestService(Layers, AcquisitionJobDirector);
            // The processing director wraps JobEngines, and Stitching wraps the processing
            // director, so stitching work ends up on the same engine service.
            ProcessingJobDirector = new ProcessingJobDirector(JobEngines);
            Stitching = new StitchingService(ProcessingJobDirector);
            ImageData = new ImageDataService(Layers);
            JobQueueIsBusy = new JobQueueIsBusyService(AcquisitionJobDirector);
            TileLayerCreation = new TileLayerCreationService(Layers, Selection);
            TileLayerManager = new TileLayerManager(Microscope.PluginGuid, Microscope);
            // Points the current project at TempFolder, the same folder given to
            // ConfigurationProvider, so project-relative and configuration paths agree.
            Application.CurrentProject = new ProjectInfo(TempFolder);
            // The plug-in's GUID is registered under "ArrayTomo" before ArrayTomoDataService is
            // built on this provider at the next group of lines.
            ConfigurationProvider.Register(PluginGuidHolder.Guid, "ArrayTomo");

            // The one memory log fills both logger parameters, so every message the plug-in writes
            // lands in Log whichever channel it uses.
            LoggingService = new ATLoggingService(Log, Log);

            // As ArrayTomoPlugin.CreateOfflineArrayTomoServices.
            LayerDeletionHelper = new LayerDeletionHelper(Layers, LoggingService);
            ArrayTomoDataService = new ArrayTomoDataService(ConfigurationProvider);
            AnnotationManager = new AnnotationManager();
            RefinementPositioningService = new RefinementPositioningService();
            ArrayTomoWorkflowStateService = new ArrayTomoWorkflowStateService(ArrayTomoDataService, Layers, LoggingService);
            ArrayTomoLayerTypeIdentifierService = new ArrayTomoLayerTypeIdentifierService(ArrayTomoDataService, Layers, Application);
            TileSetArraySelectionService = new TileSetArraySelectionService(ArrayTomoLayerTypeIdentifierService, Selection);

            // As ArrayTomoPlugin.CreateOnlineArrayTomographyServices.
            var isOnline = true;
            // Kept in a local variable and published to the readonly field only at the end. The
            // helper is needed to build the name, clean-up, creation and tile set array services,
            // yet it also needs those services. The cycle is broken by constructing it first and
            // handing it the four services later through SetupWithATServices.
            var layerHelper = new ArrayTomoLayerHelper(ArrayTomoDataService, Microscope,
                Layers, Viewer, Application, Dialogs, ArrayTomoLayerTypeIdentifierService);
            TileSetArrayService = new TileSetArrayService(Selection, Layers,
                Application, AcquisitionJobDirector, AcquisitionRequests,
                TileLayerCollectionSync, layerHelper, Dialogs, LoggingService, ArrayTomoLayerTypeIdentifierService,
                TileSetArraySelectionService, isOnline);
            ArrayTomoLayerNameService = new ArrayTomoLayerNameService(JobQueueIsBusy,
                layerHelper, ArrayTomoDataService, ArrayTomoLayerTypeIdentifierService, isOnline);
            // The clean-up service receives the immediate dispatcher, so any work it dispatches
            // runs on the calling thread during the test.
            ArrayTomoCleanUpService = new ArrayTomoCleanUpService(Dialogs, Layers,
                Dispatcher, ArrayTomoDataService, ArrayTomoLayerNameService, layerHelper, ArrayTomoWorkflowStateService, LayerDeletionHelper, LoggingService);
            ArrayTomoLayerCreationService = new ArrayTomoLayerCreationService(ArrayTomoDataService, layerHelper, ArrayTomoLayerNameService,
                ArrayTomoCleanUpService, Layers, TileLayerCreation);
            SectionPreviewRegionCalculator = new SectionPreviewRegionCalculator(layerHelper, Microscope);
            SectionPreviewTileSetCreator = new SectionPreviewTileSetCreator(Microscope,
                Layers,
                ArrayTomoLayerNameService,
                TileLayerManager,
                Dialogs, ArrayTomoLayerCreationService);
            // Built after the region calculator, layer creation service and tile set array
            // service, all of which it takes as arguments.
            TileSetArrayCreationService = new TileSetArrayCreationService(SectionPreviewRegionCalculator,
                Dialogs,
                Selection,
                Dispatcher,
                layerHelper,
                ArrayTomoLayerCreationService,
                TileLayerManager,
                Microscope,
                TileSetArrayService,
                LayerDeletionHelper,
                LoggingService);
            // Takes the in-memory Configuration service, not ConfigurationProvider, together with
            // the real path and directory wrappers, so any folder checks it makes touch the actual
            // file system.
            StitchAllTriggerService = new StitchAllTriggerService(AcquisitionJobDirector, Stitching, ArrayTomoLayerTypeIdentifierService, Layers, ArrayTomoDataService, Configuration, PathWrap, DirectoryWrap);
            // Completes the helper's wiring only now that all four services exist; until this call
            // the helper has not received them.
            layerHelper.SetupWithATServices(ArrayTomoLayerNameService, ArrayTomoCleanUpService, ArrayTomoLayerCreationService, TileSetArrayService);
            ArrayTomoLayerHelper = layerHelper;
        }

        /// <summary>
        /// The workflow and its steps as ArrayTomoPlugin.CreateArrayTomoWorkflow builds them, less the views and the
        /// refinement step (SectionRefinementStep holds WPF fields and cannot load under Mono).
        /// </summary>
        public ArrayTomoWorkflow CreateWorkflow()
        {
            // Each call builds a new workflow and new steps and overwrites the public fields
            // below. Every step is given this same Workflow instance and the fixture's shared
            // services, so the steps and the workflow act on one state.
            Workflow = new ArrayTomoWorkflow(ViewerInteraction, WorkflowService,
                Layers,
                ArrayTomoLayerHelper, ArrayTomoWorkflowStateService, ArrayTomoCleanUpService,
                Dialogs, LayerDeletionHelper);

            // Dialogs again fills two parameters, as it does for every step below.
            SectionDefinitionStep = new SectionDefinitionStep(Workflow,
                ViewerInteraction,
                ArrayTomoLayerCreationService, Microscope, AnnotationManager, Selection,
                ImageProcessing, Layers, ArrayTomoLayerHelper, HotKeys, Dispatcher,
                Dialogs, Dialogs, ArrayTomoCleanUpService, LoggingService);

            OrderSectionsStep = new OrderSectionsStep(ViewerInteraction, Selection,
                Layers, ViewerSuspend, Microscope, ArrayTomoLayerTypeIdentifierService,
                Workflow,
                ArrayTomoLayerHelper, Dialogs, Dialogs, ArrayTomoCleanUpService, HotKeys, LoggingService);

            // Built before SectionPreviewStep because that step takes it as an argument; it is
            // also stored so tests can reach it directly.
            SectionPreviewAcquisitionHandler = new SectionPreviewAcquisitionHandler(Workflow, AcquisitionRequests, AcquisitionJobDirector, Layers);

            SectionPreviewStep = new SectionPreviewStep(SectionPreviewRegionCalculator,
                SectionPreviewTileSetCreator,
                SectionPreviewAcquisitionHandler,
                LayerDeletionHelper,
                Layers,
                Selection, AcquisitionJobDirector, Microscope, ArrayTomoLayerCreationService,
                ArrayTomoWorkflowStateService,
                Viewer, Workflow, ArrayTomoLayerHelper, Dialogs, Dialogs,
                ArrayTomoCleanUpService, LoggingService);

            CreateTileSetArraysStep = new CreateTileSetArraysStep(Layers, Microscope,
                TileLayerManager, TileSetArrayCreationService, ArrayTomoLayerTypeIdentifierService, Workflow, ArrayTomoLayerHelper,
                Dialogs, Dialogs, ArrayTomoCleanUpService, LoggingService);

            AcquireTileSetsStep = new AcquireTileSetsStep(Workflow, AcquisitionRequests,
                Dispatcher, AcquisitionJobDirector, Layers, Application,
                ArrayTomoDataService, ArrayTomoLayerTypeIdentifierService, Microscope, ArrayTomoLayerHelper, Dialogs, Dialogs,
                ArrayTomoCleanUpService, LoggingService);

            // List order is the step order the workflow sees: definition, ordering, preview, tile
            // set array creation, then acquisition, five steps in all.
            Workflow.Steps = new List<IWorkflowStep>
            {
                SectionDefinitionStep,
                OrderSectionsStep,
                SectionPreviewStep,
                CreateTileSetArraysStep,
                AcquireTileSetsStep,
            };

            // The same object is also left in the Workflow field.
            return Workflow;
        }

        /// <summary>
        /// These fields stay null until CreateWorkflow runs, and each later call replaces them with
        /// new instances.
        /// </summary>
        public ArrayTomoWorkflow Workflow;
        public SectionDefinitionStep SectionDefinitionStep;
        public OrderSectionsStep OrderSectionsStep;
        public ISectionPreviewAcquisitionHandler SectionPreviewAcquisitionHandler;
        public SectionPreviewStep SectionPreviewStep;
        public CreateTileSetArraysStep CreateTileSetArraysStep;
        public AcquireTileSetsStep AcquireTileSetsStep;

        /// <summary>The tile set array tab's view model as ArrayTomoPlugin.InitializeOnlineComponents builds it (with another process, if given).</summary>
        public TileSetArrayControlViewModel CreateTileSetArrayControlViewModel(SystemInterface.Diagnostics.IProcess process = null)
        {
            // Built from the fixture's shared services on each call. A null process falls back to
            // the fixture's ProcessWrap, and any other IProcess passed in replaces it for this
            // view model only.
            return new TileSetArrayControlViewModel(Dialogs, Dialogs,
                Selection,
                ArrayTomoLayerHelper,
                TileSetArrayService,
                TileSetArrayCreationService,
                Application,
                ArrayTomoDataService,
                ProcessingJobDirector,
                ArrayTomoLayerTypeIdentifierService,
                TileSetArraySelectionService,
                process ?? ProcessWrap,
                PathWrap,
                DirectoryWrap,
                AcquisitionJobDirector,
                Layers,
                ArrayTomoLayerCreationService,
                LayerDeletionHelper,
                LoggingService);
        }
    }
}
