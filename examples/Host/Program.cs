/*
 * Loads a plug-in assembly from the program's own folder, finds its IPluginFactory exports with
 * MEF and runs each one against a hand-built set of host services. Main gets its catalog from
 * Catalog, which falls back to one catalog per loadable type when some types fail to load. The
 * layers manager, selection, job directors and microscope manager are each shared by several
 * services inside a single ServiceRegistry. The registrations and licence requests printed
 * afterwards are read from the recording services after Initialize, so they show what
 * initialization asked for.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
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

namespace Host
{
    /// <summary>
    /// The host's part and no more: finds the plug-in by MEF in its assembly, initializes it with a service locator
    /// holding the stand-in host services and a connected stand-in microscope, and prints what the plug-in offers.
    /// </summary>
    public static class Program
    {
        private const string PluginAssembly = "Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.dll";

        // The SEM microscope plug-in's GUID (one of ArrayTomoPlugin's InitializationDependencies).
        private static readonly Guid MicroscopePluginGuid = new Guid("{bb3b6396-7dbc-41da-810a-32b583f4d214}");

        public static int Main()
        {
            var pluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginAssembly);
            Console.WriteLine("Plug-in assembly: " + pluginPath);
            // The .config file beside the assembly is only reported here; a missing one does not
            // stop the run.
            Console.WriteLine("Settings file:    " + (File.Exists(pluginPath + ".config") ? "present" : "MISSING") + " (" + PluginAssembly + ".config)");

            var container = new CompositionContainer(Catalog(pluginPath));
            var factories = container.GetExportedValues<IPluginFactory>().ToList();
            Console.WriteLine("Found by MEF:     " + string.Join(", ", factories.Select(f => f.GetType().FullName)));
            // With no factory the program exits with code 1 and builds no services.
            if (factories.Count == 0)
            {
                return 1;
            }

            var layers = new LayersManagerService();
            var selection = new SelectionService(layers);
            var acquisitionJobDirector = new AcquisitionJobDirector();
            var jobEngines = new JobEngineService();
            var processingJobDirector = new ProcessingJobDirector(jobEngines);
            var log = new MemoryLoggingService();
            var license = new RefusingLicenseService();
            var ui = new RecordingUIPopulationService();
            var menus = new RecordingMenuPopulationService();
            var configurationProvider = new RecordingConfigurationProvider(Path.Combine(Path.GetTempPath(), "at-host"));
            // IsConnected is set before the registry and the TileLayerManager receive this
            // instance, so the plug-in sees a connected microscope from the start of Initialize.
            var microscope = new MicroscopeManager(MicroscopePluginGuid) { IsConnected = true };
            // The same layers, selection and director objects are passed to several services, so
            // changes made through one of them are visible through the others.
            var host = new ServiceRegistry(log, license, ui, menus, configurationProvider, layers, selection,
                new ScriptedDialogService(), new ImmediateDispatcherService(), new InMemoryApplicationService(),
                new InMemoryViewerService(), new InMemoryViewerInteractionService(), new RecordingViewerSuspendService(),
                new InMemoryHotKeysService(), new InMemoryWorkflowService(), new InMemoryViewLookupService(),
                new InMemorySystemLockService(), new InMemoryConfigurationService(), acquisitionJobDirector,
                new AcquisitionRequestService(layers, acquisitionJobDirector), jobEngines,
                processingJobDirector, new JobQueueIsBusyService(acquisitionJobDirector),
                new StitchingService(processingJobDirector), new ImageProcessingService(), new ImageDataService(layers),
                new TileLayerCreationService(layers, selection), new TileLayerCollectionSyncService(),
                microscope, new TileLayerManager(microscope.PluginGuid, microscope));

            foreach (var factory in factories)
            {
                // Initialize runs before any descriptor property is read, so Active and the
                // recorded registrations reflect the result of initialization.
                factory.Initialize(host);
                Console.WriteLine("Initialized:      " + factory.GetType().Name);

                // A direct cast: a factory that does not implement IPluginDescriptor throws
                // InvalidCastException and ends the run.
                var descriptor = (IPluginDescriptor)factory;
                Console.WriteLine("DisplayName:      " + descriptor.DisplayName);
                Console.WriteLine("Version:          " + descriptor.Version);
                Console.WriteLine("PluginGuid:       " + descriptor.PluginGuid);
                // The provider, licence, UI and menu services are shared across loop iterations,
                // so with several factories each printout includes what earlier factories
                // registered.
                Console.WriteLine("Configuration:    " + string.Join(", ", configurationProvider.Registrations.Select(r => r.Value + " under " + r.Key)));
                // Distinct collapses repeated requests for one option, and each remaining option
                // is passed to GetLicense again to show whether it was granted.
                Console.WriteLine("Licences asked:   " + string.Join(", ", license.RequestedOptions.Distinct().ToList().Select(o => o + " (" + (license.GetLicense(o).IsActivated ? "granted" : "refused") + ")")));
                Console.WriteLine("Active:           " + descriptor.Active);
                // A factory that is not an IWorkflowFactory gives null here, which prints as 0
                // workflows.
                var workflows = (factory as IWorkflowFactory)?.GetWorkflows();
                // For null workflows the lifted comparison with 0 is false, so no name list is
                // appended.
                Console.WriteLine("Workflows:        " + (workflows?.Count ?? 0) + (workflows?.Count > 0 ? ": " + string.Join(", ", workflows.Select(w => w.NameUid)) : ""));
                Console.WriteLine("Controls:         " + ui.Controls.Count + (ui.Controls.Count > 0 ? ": " + string.Join(", ", ui.Controls.Select(c => c.GetType().Name)) : ""));
                Console.WriteLine("Menus:            " + menus.Registrations.Count + (menus.Registrations.Count > 0 ? ": " + string.Join(", ", menus.Registrations.Select(m => m.MenuName)) : ""));
                if (!descriptor.Active)
                {
                    Console.WriteLine("The plug-in is inactive: the PerseusBase licence is refused on the stand-in host, so it offers no workflow, tab or menu.");
                }
            }

            return 0;
        }

        /// <summary>
        /// The host's catalog: an AssemblyCatalog over the plug-in assembly. Mono has no WPF (PresentationFramework), so
        /// the assembly's views cannot load and the AssemblyCatalog fails: MEF then reads its other types one by one.
        /// </summary>
        public static ComposablePartCatalog Catalog(string assemblyPath)
        {
            var catalog = new AssemblyCatalog(assemblyPath);
            try
            {
                // Enumerating Parts forces every type to load, so a ReflectionTypeLoadException is
                // raised here rather than later in GetExportedValues.
                catalog.Parts.ToList();
                return catalog;
            }
            catch (ReflectionTypeLoadException e)
            {
                // e.Types holds null for each type that failed to load. For example, with 10 types
                // of which 3 are null, 7 TypeCatalogs are built and only those whose type exports
                // something are kept.
                var parts = e.Types.Where(t => t != null).Select(t => new TypeCatalog(t)).Where(HasParts).ToList();
                Console.WriteLine("MEF catalog:      " + e.Types.Count(t => t == null) + " of " + e.Types.Length + " types need WPF; read type by type: " + parts.Count + " part(s)");
                return new AggregateCatalog(parts);
            }
        }

        private static bool HasParts(TypeCatalog catalog)
        {
            try
            {
                // Reading Parts can itself throw for a type whose members refer to assemblies that
                // cannot load.
                return catalog.Parts.Any(part => part.ExportDefinitions.Any());
            }
            catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException)
            {
                // Only these two exception types cause the type to be skipped; any other exception
                // propagates out of Catalog.
                return false;
            }
        }
    }
}
