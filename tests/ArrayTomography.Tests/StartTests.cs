/*
 * Checks the plug-in's start-up as the host runs it. A MEF catalog over the plug-in assembly must
 * yield exactly one IPluginFactory, which is initialized against a ServiceRegistry built from
 * fixture services plus recording UI, menu and configuration services. Before initialization the
 * global ATServices locator is pointed at a locator owned by the test, and it is reset in finally
 * so registrations do not leak into other tests. Without a licence the plug-in must still register
 * its configuration, expose the microscope manager only when the microscope was connected at
 * start, request a single licence option and build no workflows, controls or menus. A second test
 * checks that the online flag comes from the assembly's shipped .config file.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Maps.Common.PluginHelpers;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Plugins.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Xunit;

namespace ArrayTomography.Tests
{
    /// <summary>The start: the host finds ArrayTomoPlugin by MEF and calls Initialize.</summary>
    public class StartTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PluginFoundByMefInitializesOnTheHostAndStaysInactiveWithoutLicence(bool microscopeConnectedAtStart)
        {
            var f = new PluginFixture();
            // Set before the registry is built so the plug-in sees this state during Initialize;
            // both cases run.
            f.Microscope.IsConnected = microscopeConnectedAtStart;
            var ui = new RecordingUIPopulationService();
            var menus = new RecordingMenuPopulationService();
            var configurationProvider = new RecordingConfigurationProvider(f.TempFolder);
            var host = new ServiceRegistry(f.Log, f.License, ui, menus, configurationProvider, f.Layers, f.Selection,
                f.Dialogs, f.Dispatcher, f.Application, f.Viewer, f.ViewerInteraction, f.ViewerSuspend, f.HotKeys,
                f.WorkflowService, f.ViewLookup, f.SystemLock, f.Configuration, f.AcquisitionJobDirector,
                f.AcquisitionRequests, f.JobEngines, f.ProcessingJobDirector, f.JobQueueIsBusy, f.Stitching,
                f.ImageProcessing, f.ImageData, f.TileLayerCreation, f.TileLayerCollectionSync,
                new MicroscopeManager(Guid.NewGuid()), f.Microscope, f.TileLayerManager);

            // ATServices is global: the plug-in registers into a locator of this test's own, dropped at the end.
            var atServices = new Maps.Plugins.Services.ServiceLocator.ServiceLocator();
            // The lambda returns the local locator, so every ATServices lookup in the plug-in
            // lands in this test's instance.
            ATServices.SetLocationProvider(() => atServices);
            try
            {
                // Single throws if MEF finds no factory or more than one, so the count is part of
                // the check.
                var plugin = PluginsFoundByMef().Single();
                plugin.Initialize(host);
                // a microscope connecting later builds nothing for the inactive plug-in
                f.Microscope.IsConnected = true;

                // The recording provider keys registrations by plug-in guid and holds the
                // registered name.
                Assert.Equal("ArrayTomo", configurationProvider.Registrations[PluginGuidHolder.Guid]);
                // When the microscope connects only after Initialize, nothing is registered and
                // the lookup yields null.
                Assert.Same(microscopeConnectedAtStart ? f.Microscope : null, ATServices.GetService<IMicroscopeManager>());
                Assert.False(((IPluginDescriptor)plugin).Active);
                // Distinct allows the same option to be requested repeatedly; Single then demands
                // exactly one distinct option.
                Assert.Equal(LicenseOptionName.PerseusBase, Assert.Single(f.License.RequestedOptions.Distinct()));
                Assert.Empty(((IWorkflowFactory)plugin).GetWorkflows());
                Assert.Empty(ui.Controls);
                Assert.Empty(menus.Registrations);
            }
            finally
            {
                // Runs even when an assertion throws, so the global provider is always cleared.
                ATServices.SetLocationProvider(null);
            }
        }

        [Fact]
        public void OnlineIsReadFromTheShippedSettings()
        {
            // The settings file sits beside the assembly under its full file name plus ".config",
            // e.g. "Plugin.dll" gives "Plugin.dll.config".
            Assert.True(File.Exists(typeof(ArrayTomoPluginManager).Assembly.Location + ".config"));
            Assert.True(ArrayTomoPluginManager.Online);
        }

        // As the host does: the example host's catalog over the plug-in assembly, importing IPluginFactory.
        private static IPluginFactory[] PluginsFoundByMef()
        {
            var catalog = Host.Program.Catalog(typeof(ArrayTomoPluginManager).Assembly.Location);
            // GetExportedValues creates and composes an instance for every IPluginFactory export
            // in the catalog.
            return new CompositionContainer(catalog).GetExportedValues<IPluginFactory>().ToArray();
        }
    }
}
