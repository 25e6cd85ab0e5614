/*
 * Builds one plug-in on a fresh PluginFixture per test, drives its layer creation, data, workflow
 * state, clean-up, tile set array and preview services, and checks layer trees, display names,
 * saved parameters and geometry. The first region runs whole jobs end to end. The second pins the
 * rules those jobs rely on: renaming, empty-group removal, ignored or stale input, file checks,
 * project loading and coordinate maths. Clean-up that the service normally runs on timers is run
 * at once by reflection, so deletion results can be checked in the same test. Lengths are in
 * micrometres, and Near compares doubles to within 1e-6.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Media;
using Maps.Common.Extensions;
using Maps.Common.PerseusBase;
using Maps.Plugins.DataTypes;
using Maps.Plugins.DataTypes.Layers;
using Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Xunit;

namespace ArrayTomography.Tests
{
    /// <summary>
    /// The data and service layer (layer creation, names, data caches, type identification, clean-up, tile set
    /// arrays, section previews, refinement positioning) on the stand-in host, built as ArrayTomoPlugin builds it.
    /// </summary>
    public class DataServicesTests
    {
        /// <summary>
        /// Decimal places used by Assert.Equal(double, double, int) for angles and single values;
        /// sequences of doubles use Near instead.
        /// </summary>
        private const int Precision = 6;

        #region The jobs

        [Fact]
        public void SampleArrayGroupSectionGroupAndSectionsAreCreatedWithTheNamesAndDataOfTheNameService()
        {
            // Each test builds its own fixture, so no layers, data or event handlers carry over
            // from another test.
            var f = new PluginFixture();

            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var first = AddSection(f, 0, 0);
            // Sections are 200 x 100 um (see AddSection), so 1000 um apart they never overlap.
            var second = AddSection(f, 1000, 0, stageRotation: 30);

            // The sample array group must hold exactly one child, the section group; the sections
            // go into that child, not into the sample group.
            var sectionGroup = Assert.IsAssignableFrom<ILayerGroup>(Assert.Single(sample.Layers));
            Assert.Equal(new ILayer[] { sample }, f.Layers.RootLayers);
            Assert.Equal(new[] { f.ArrayTomoLayerNameService.DefaultSampleArrayName, f.ArrayTomoLayerNameService.SectionGroupName },
                new[] { sample.DisplayName, sectionGroup.DisplayName });
            Assert.Same(sample, f.ArrayTomoLayerHelper.CurrentSampleArrayGroup);
            Assert.Same(sectionGroup, f.ArrayTomoLayerHelper.CurrentSectionGroup);
            Assert.Equal(ArrayTomoLayerType.SampleArrayGroup, f.ArrayTomoDataService.GetParameters(sample).ArrayTomoLayerType);
            Assert.Equal(ArrayTomoLayerType.SectionGroup, f.ArrayTomoDataService.GetParameters(sectionGroup).ArrayTomoLayerType);

            Assert.Equal(new ILayer[] { first, second }, sectionGroup.Layers);
            // Section names are four-digit and one-based, and they follow the saved SectionIndex
            // (1 and 2 below).
            Assert.Equal(new[] { "Section 0001", "Section 0002" }, Names(sectionGroup));
            Assert.Equal(new[] { 1, 2 }, new[] { first, second }.Select(s => f.ArrayTomoDataService.GetParameters(s).SectionIndex));
            Assert.Equal(ArrayTomoLayerType.Section, f.ArrayTomoDataService.GetParameters(second).ArrayTomoLayerType);
            Assert.Equal(30, second.StageRotation.Degrees, Precision);
            // A freshly created section must be deletable; the acquired-tile test later shows this
            // permission being taken away.
            Assert.True(second.Permissions.HasFlag(LayerPermission.Delete));
        }

        [Fact]
        public void SectionAndGroupParametersAreSavedInTheLayerDataCachesAndReadBack()
        {
            var f = new PluginFixture();
            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            AddSection(f, 0, 0);
            var section = AddSection(f, 1000, 0);
            var array = f.ArrayTomoLayerCreationService.CreateTileArrayGroup(sample);
            var previewGroup = f.ArrayTomoLayerCreationService.CreateSectionPreviewLayerGroup();
            var previewGuid = Guid.NewGuid();

            // Every kind of workflow state is saved through the first set of services, so that the
            // reader below can only pass by finding it on the layers.
            f.ArrayTomoWorkflowStateService.SaveSectionDetectionMode(sample, SectionDetectionMode.Manual);
            f.ArrayTomoWorkflowStateService.SaveSectionOrderStatus(sample, true);
            f.ArrayTomoWorkflowStateService.SaveSectionPreviewLayergroup(sample, previewGroup);
            f.ArrayTomoWorkflowStateService.SaveSectionPreviewLinking(sample, new Dictionary<IAnnotationLayer, Guid> { { section, previewGuid } });
            f.ArrayTomoDataService.GetOrCreateParameters(array).StitchDuringAcquisition = true;
            f.ArrayTomoDataService.GetOrCreateParameters(array).StitchedResultsDirectory = "/data/stitched";

            // read back by services that did not save them: the data lives with the layers
            var reader = new ArrayTomoDataService(f.ConfigurationProvider);
            var state = new ArrayTomoWorkflowStateService(reader, f.Layers, f.LoggingService).GetWorkflowStateData(sample);
            Assert.Equal(SectionDetectionMode.Manual, state.DetectionMode);
            Assert.True(state.SectionOrderComplete);
            Assert.Same(previewGroup, state.SectionPreviewGroup);
            Assert.Equal(previewGuid, Assert.Single(state.SectionPreviewLUT, kv => kv.Key == section).Value);
            // The second section keeps index 2, which was given at creation and never saved
            // explicitly.
            Assert.Equal(2, reader.GetParameters(section).SectionIndex);
            Assert.True(reader.GetParameters(array).StitchDuringAcquisition);
            Assert.Equal("/data/stitched", reader.GetParameters(array).StitchedResultsDirectory);
        }

        [Fact]
        public void LayersAreToldApartByTheirTypeAndSelectingATileSetArrayGroupIsSeenAsSuch()
        {
            var f = new PluginFixture();
            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var section = AddSection(f, 0, 0);
            var array = CreateTileSetArray(f, section);
            var foreignGroup = f.Layers.CreateLayerGroup("Other");
            // A tile set under a group the plug-in did not create; together with that group it
            // must be identified as None.
            var foreignTileSet = f.TileLayerCreation.CreateTileLayer(new TileLayerCreationParameters(
                "Foreign", foreignGroup, Pos(0, 0), Um(50), Um(50), Angle.Empty, f.TileLayerManager, null, "Tile Set", false));
            var selections = 0;
            // Counts how often the event fires from here on; creating the array happened before
            // this handler was attached.
            f.TileSetArraySelectionService.TileSetArraySelected += (s, e) => selections++;

            var layers = new ILayer[] { sample, f.ArrayTomoLayerHelper.CurrentSectionGroup, section, array, array.Layers[0], foreignGroup, foreignTileSet };
            // The order of expected types matches the layers array above one for one, so adding a
            // layer means adding its type at the same position.
            Assert.Equal(new[]
            {
                ArrayTomoLayerType.SampleArrayGroup, ArrayTomoLayerType.SectionGroup, ArrayTomoLayerType.Section,
                ArrayTomoLayerType.TilesetArrayGroup, ArrayTomoLayerType.Tileset, ArrayTomoLayerType.None, ArrayTomoLayerType.None,
            }, layers.Select(f.ArrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType).ToArray());

            Assert.True(f.TileSetArraySelectionService.IsTileSetArrayCurrentlySelected);   // creation selects it
            f.Selection.SelectLayer(section);
            Assert.False(f.TileSetArraySelectionService.IsTileSetArrayCurrentlySelected);
            f.Selection.SelectLayer(array);
            Assert.True(f.TileSetArraySelectionService.IsTileSetArrayCurrentlySelected);
            f.Selection.SelectLayer(foreignGroup);
            Assert.False(f.TileSetArraySelectionService.IsTileSetArrayCurrentlySelected);
            // Three SelectLayer calls and three events: the event fires on every selection change,
            // including moves away from an array, not only when an array gets selected.
            Assert.Equal(3, selections);
        }

        [Fact]
        public void DeletingASectionCleansUpItsLayersAndDataAndRenumbersWhatRemains()
        {
            var f = new PluginFixture();
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var sections = new[] { AddSection(f, 0, 0), AddSection(f, 1000, 0), AddSection(f, 2000, 0) };
            var array = CreateTileSetArray(f, sections[0]);
            // Previews are linked per section, so deleting a section must also remove its own
            // preview.
            var previews = CreatePreviews(f, sections);
            // The array was made from the first section and copied to each section in order, so
            // index 1 is the tile set of the section deleted next.
            var doomedTileSet = array.Layers[1];

            Assert.True(f.LayerDeletionHelper.TryDeleteLayer(sections[1]));
            // Without this the clean-up would only run after the service's timers fire, after the
            // asserts.
            RunCleanUpTimers(f);

            Assert.Null(f.ArrayTomoDataService.GetParameters(sections[1]));
            Assert.Null(f.Layers.FindLayer(doomedTileSet.Guid));
            Assert.Null(f.Layers.FindLayer(previews[1].Guid));
            Assert.Equal(new ILayer[] { sections[0], sections[2] }, f.ArrayTomoLayerHelper.CurrentSectionGroup.Layers);
            // After deleting the middle section, the old third section becomes index 2 and is
            // renamed to match; tile set and preview names are shifted the same way.
            Assert.Equal(new[] { "Section 0001", "Section 0002" }, Names(f.ArrayTomoLayerHelper.CurrentSectionGroup));
            Assert.Equal(2, f.ArrayTomoDataService.GetParameters(sections[2]).SectionIndex);
            Assert.Equal(new[] { "Array Tile Set 001-0001", "Array Tile Set 001-0002" }, Names(array));
            Assert.Equal("Section 0002-preview", previews[2].DisplayName);
            // An unexpected error during clean-up would show as a dialog carrying an exception;
            // none may be recorded.
            Assert.DoesNotContain(f.Dialogs.Dialogs, d => d.Exception != null);
        }

        [Fact]
        public void DeletingTheSampleArrayGroupCleansUpAllItsDataAndPreviews()
        {
            var f = new PluginFixture();
            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var sections = new[] { AddSection(f, 0, 0), AddSection(f, 1000, 0) };
            CreateTileSetArray(f, sections[0]);
            CreatePreviews(f, sections);
            var deletedEvents = 0;
            f.ArrayTomoCleanUpService.SampleArrayGroupDeleted += (s, e) => deletedEvents++;

            Assert.True(f.LayerDeletionHelper.TryDeleteLayer(sample));
            RunCleanUpTimers(f);

            // Besides the sample group and everything under it, the preview group, now empty, must
            // be gone, so no root layer is left.
            Assert.Empty(f.Layers.GetAllLayers());   // the emptied preview group goes too
            Assert.Null(f.ArrayTomoDataService.GetParameters(sample));
            Assert.All(sections, s => Assert.Null(f.ArrayTomoDataService.GetParameters(s)));
            Assert.Null(f.ArrayTomoLayerHelper.CurrentSampleArrayGroup);
            Assert.Equal(ArrayTomoLayerType.None, f.ArrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(sample));
            // A single deletion raises the event once, even though several layers and caches are
            // cleaned up.
            Assert.Equal(1, deletedEvents);
            Assert.DoesNotContain(f.Dialogs.Dialogs, d => d.Exception != null);
        }

        [Fact]
        public void TileSetArrayIsCreatedForARegionInASectionCopiedToEverySectionThenQueuedAndDequeued()
        {
            var f = new PluginFixture();
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var sections = new[] { AddSection(f, 0, 0), AddSection(f, 1000, 0), AddSection(f, 2000, 500) };
            // Region 10 um right and 5 um up of the first section's centre, 50 x 40 um, unrotated;
            // ViewerDragData takes the position in metres and the size as lengths.
            var region = new ViewerDragData(Um(10).Meters, Um(5).Meters, Um(50), Um(40), Angle.Empty);

            // The section is picked from the region, so a region outside every section would give
            // no start section (see the rotated-section test).
            var start = f.TileSetArrayCreationService.GetSectionThatContainsSelection(region);
            f.TileSetArrayCreationService.CreateTileSetArray(start, Pos(10, 5), region.Width, region.Height, Angle.Empty);

            Assert.Same(sections[0], start);
            var array = Assert.IsAssignableFrom<ILayerGroup>(f.Selection.CurrentLayer);
            Assert.Equal("Array Tile Set 001", array.DisplayName);
            Assert.Equal(new[] { "Array Tile Set 001-0001", "Array Tile Set 001-0002", "Array Tile Set 001-0003" }, Names(array));
            var tileSets = array.Layers.Cast<ITileLayer>().ToList();
            // Each copy keeps the same offset from its own section: the third section at (2000,
            // 500) gets its tile set at (2010, 505). Plane indices run 1, 2, 3 in section order.
            for (var i = 0; i < sections.Length; i++)
            {
                Assert.Same(sections[i], f.ArrayTomoLayerHelper.FindSectionThatHasTileLayer(tileSets[i]));
                AssertAt(sections[i].Origin.X.Value.Micrometers + 10, sections[i].Origin.Y.Value.Micrometers + 5, tileSets[i].Origin.ToBaseType());
                Assert.Equal(i + 1, tileSets[i].FirstPlaneIndex);
                Assert.Contains(f.ArrayTomoDataService.GetParameters(sections[i]).Layers,
                    d => d.LayerGuid == tileSets[i].Guid && d.ParentLayerGuid == array.Guid);
            }

            // Queueing and de-queueing apply to the array currently selected, which creation has
            // just made the selection.
            f.TileSetArrayService.QueueCurrentTileSetArray();
            Assert.All(JobsOf(f, tileSets), job => Assert.True(job.IsScheduled));
            f.TileSetArrayService.DeQueueCurrentTileSetArray();
            Assert.All(JobsOf(f, tileSets), job => Assert.False(job.IsScheduled));
        }

        [Fact]
        public void SectionPreviewRegionAndOffsetAreComputedAndThePreviewIsCopiedToAnotherSection()
        {
            var f = new PluginFixture();
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var source = AddSection(f, 100, 50);
            // A section turned 90 degrees, used to show that offsets turn with the section they
            // are copied to.
            var target = AddSection(f, 1100, 50, rotation: 90);

            var region = f.SectionPreviewRegionCalculator.CalculateSectionPreviewLocation(source);
            var targetRegion = f.SectionPreviewRegionCalculator.CalculateSectionPreviewLocation(target);
            AssertAt(100, 50, region.Origin);
            // The preview region has the section's own 200 x 100 um size.
            Assert.Equal(new[] { 200.0, 100.0 }, new[] { region.Width.Micrometers, region.Height.Micrometers });
            AssertAt(1100, 50, targetRegion.Origin);   // centered on the section, turned with it
            Assert.Equal(90, targetRegion.ScanRotation.Degrees, Precision);

            var group = f.ArrayTomoLayerCreationService.CreateSectionPreviewLayerGroup();
            var preview = f.SectionPreviewTileSetCreator.CreatePreviewWithCurrentMicroscopeSettings(source, group, region);
            Assert.Same(source, f.ArrayTomoLayerHelper.FindSectionThatHasTileLayer(preview));
            Assert.Equal(f.Microscope.Hfw.Meters, preview.TileHfw.Meters, Precision);
            // Moves the preview by (+20, -10) um from the section centre; the offset below is
            // taken from this position.
            preview.Origin = Pos(120, 40, 0).ToPluginType();

            var offset = f.SectionPreviewRegionCalculator.CalculatePreviewOffsetFromSection(preview, source);
            var copyRegion = f.SectionPreviewRegionCalculator.CalculateSectionPreviewLocationWithOffset(target, offset);
            var copy = f.SectionPreviewTileSetCreator.CopyPreviewToOtherSection(preview, group, target, copyRegion);

            // Traced: preview (120, 40) minus source centre (100, 50) gives (20, -10) in the
            // source's frame, whose rotation is 0.
            Assert.Equal(new[] { 20.0, -10.0 }, new[] { offset.X.Micrometers, offset.Y.Micrometers }, new Near());
            // Turning (20, -10) by 90 degrees gives (10, 20), and adding the target centre (1100,
            // 50) gives (1110, 70).
            AssertAt(1110, 70, copyRegion.Origin);   // the offset turned with the target section
            AssertAt(1110, 70, copy.Origin.ToBaseType());
            Assert.Equal(90, copy.ScanRotation.Degrees, Precision);
            Assert.Same(target, f.ArrayTomoLayerHelper.FindSectionThatHasTileLayer(copy));
            // Preview names take the preview group's name with a four-digit, one-based suffix in
            // creation order.
            Assert.Equal(new[] { "Section Previews-0001", "Section Previews-0002" }, Names(group));
            var back = f.SectionPreviewRegionCalculator.CalculatePreviewOffsetFromSection(copy, target);
            // Measuring the copy against its own section recovers the original offset with no
            // rotation left, so copying the result again would not drift.
            Assert.Equal(new[] { 20.0, -10.0, 0.0 }, new[] { back.X.Micrometers, back.Y.Micrometers, back.R.Degrees }, new Near());
        }

        [Fact]
        public void RefinementPositioningMovesASectionRectangleByAnOffsetAndBack()
        {
            var f = new PluginFixture();
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var section = AddSection(f, 300, 200);
            // Offset of +12 um in X and -7 um in Y with no rotation.
            var offset = new PhysicalOffset(Um(12), Um(-7), Angle.Empty);

            var placed = f.RefinementPositioningService.GetTransformedSectionRegionWithAnyStageRotationRemoved(section);
            // Apply then invert: (300, 200) + (12, -7) = (312, 193); the offset found from moved
            // back to placed brings it to (300, 200) again.
            var moved = placed.ApplyOffset(offset);
            var found = placed.CalculateOffset(moved);
            var back = moved.ApplyOffset(moved.CalculateOffset(placed));

            Assert.Equal(new[] { 312.0, 193.0 }, new[] { moved.X.Micrometers, moved.Y.Micrometers }, new Near());
            Assert.Equal(new[] { 12.0, -7.0 }, new[] { found.OffsetX.Micrometers, found.OffsetY.Micrometers }, new Near());
            Assert.Equal(new[] { 300.0, 200.0 }, new[] { back.X.Micrometers, back.Y.Micrometers }, new Near());
            // Moving the rectangle must not change its size.
            Assert.Equal(section.Width, back.W);
        }

        #endregion

        #region The rules they rest on

        [Fact]
        public void RenamingATileSetArrayRenamesItsTileSetsAndABusyJobQueueForbidsRenaming()
        {
            var f = new PluginFixture();
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var array = CreateTileSetArray(f, AddSection(f, 0, 0), AddSection(f, 1000, 0));

            // Renaming the array group must rename each child to the new name plus its four-digit
            // index.
            array.DisplayName = "Cortex";
            f.JobQueueIsBusy.JobQueueIsBusy = true;
            // Read while the queue is busy and reset before asserting, so a failed assert cannot
            // leave the flag set.
            var renameWhileBusy = array.Permissions.HasFlag(LayerPermission.Rename);
            f.JobQueueIsBusy.JobQueueIsBusy = false;

            Assert.Equal(new[] { "Cortex-0001", "Cortex-0002" }, Names(array));
            Assert.False(renameWhileBusy);
            Assert.True(array.Permissions.HasFlag(LayerPermission.Rename));
        }

        [Fact]
        public void DeletingTheLastSectionRemovesTheEmptySectionGroupAndSampleArrayGroup()
        {
            var f = new PluginFixture();
            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var section = AddSection(f, 0, 0);
            var deletedEvents = 0;
            f.ArrayTomoCleanUpService.SampleArrayGroupDeleted += (s, e) => deletedEvents++;

            // Removing the only section leaves the section group empty, and through it the sample
            // group; both must go.
            f.LayerDeletionHelper.TryDeleteLayer(section);
            RunCleanUpTimers(f);

            Assert.Empty(f.Layers.GetAllLayers());
            Assert.Null(f.ArrayTomoDataService.GetParameters(sample));
            Assert.Null(f.ArrayTomoLayerHelper.CurrentSampleArrayGroup);
            Assert.Equal(1, deletedEvents);
        }

        [Fact]
        public void DeletingEveryTileSetOfAnArrayRemovesTheEmptyArrayAndKeepsTheSections()
        {
            var f = new PluginFixture();
            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var sections = new[] { AddSection(f, 0, 0), AddSection(f, 1000, 0) };
            var array = CreateTileSetArray(f, sections);

            // ToList takes a snapshot first, because each deletion changes array.Layers.
            foreach (var tileSet in array.Layers.ToList())
            {
                f.LayerDeletionHelper.TryDeleteLayer(tileSet);
            }

            RunCleanUpTimers(f);

            Assert.True(array.IsDestroyed);
            Assert.Equal(new ILayer[] { f.ArrayTomoLayerHelper.CurrentSectionGroup }, sample.Layers);
            Assert.All(sections, s => Assert.Empty(f.ArrayTomoDataService.GetParameters(s).Layers));
            // Once the emptied array has been removed by clean-up, deleting it again fails, and
            // the log must mention its Guid.
            Assert.False(f.LayerDeletionHelper.TryDeleteLayer(array));
            Assert.Contains(f.Log.Entries, e => e.Message.Contains(array.Guid.ToString()));
        }

        [Fact]
        public void WorkflowStateIgnoresAMissingSampleGroupAndDropsLinksOfDeletedSections()
        {
            var f = new PluginFixture();
            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var kept = AddSection(f, 0, 0);
            var deleted = AddSection(f, 1000, 0);
            f.ArrayTomoWorkflowStateService.SaveSectionPreviewLinking(sample,
                new Dictionary<IAnnotationLayer, Guid> { { kept, Guid.NewGuid() }, { deleted, Guid.NewGuid() } });

            // A null sample group is only logged: nothing is thrown and nothing is saved, as the
            // asserts below show.
            f.ArrayTomoWorkflowStateService.SaveSectionOrderStatus(null, true);
            // Deletes directly through the layer manager, not through the deletion helper, then
            // stops the timers so clean-up does not run; the LUT must drop the deleted section by
            // itself.
            f.Layers.DeleteLayer(deleted);
            StopTimers((ArrayTomoCleanUpService)f.ArrayTomoCleanUpService);

            Assert.Contains(f.Log.Entries, e => e.Message == "No sample group passed to save the section order state to.");
            Assert.False(f.ArrayTomoDataService.GetParameters(sample).SectionOrderSet);
            // Only the kept section remains as a key, although links for both sections were saved.
            Assert.Equal(new[] { kept }, f.ArrayTomoWorkflowStateService.GetWorkflowStateData(sample).SectionPreviewLUT.Keys.ToArray());
        }

        [Fact]
        public void ARefinementImageIsFoundOnlyWhileItsFileExists()
        {
            var f = new PluginFixture();
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var section = AddSection(f, 0, 0);
            // GetTempFileName creates an empty file, so the path exists when it is saved.
            var file = Path.GetTempFileName();
            try
            {
                f.ArrayTomoWorkflowStateService.SetRefinementImageFile(section, file, Um(0.5));
                var found = f.ArrayTomoWorkflowStateService.GetRefinementImageFileName(section);
                // The file is deleted between the two lookups: found before, gone after.
                File.Delete(file);

                Assert.Equal(Tuple.Create(file, Um(0.5)), found);
                Assert.Null(f.ArrayTomoWorkflowStateService.GetRefinementImageFileName(section));
                // A lookup that finds the file missing also clears the saved file name from the
                // section's parameters.
                Assert.Null(f.ArrayTomoDataService.GetParameters(section).RefinementImageFile);
            }
            finally
            {
                // Runs again in case an assert or lookup threw before the delete above;
                // File.Delete does nothing for a path that no longer exists.
                File.Delete(file);
            }
        }

        [Fact]
        public void SectionDataLoadedFromAProjectKeepsItsLayersAndUpgradesOldFrames()
        {
            // Frame is an older layer type; reading it back must turn it into Section.
            var saved = new SectionParameters { ArrayTomoLayerType = ArrayTomoLayerType.Frame, SectionIndex = 3 };
            saved.Layers.Add(new LayerData(Guid.NewGuid(), Guid.NewGuid()));
            var serializer = new DataContractSerializer(typeof(SectionParameters));
            var stream = new MemoryStream();
            // Round-trips through the data contract serializer without any plug-in, the way a
            // project file is written and read.
            serializer.WriteObject(stream, saved);
            stream.Position = 0;

            var loaded = (SectionParameters)serializer.ReadObject(stream);
            // Added after loading, to check that Layers and the serialized LayerData still share
            // the same content once deserialized.
            loaded.Layers.Add(new LayerData(Guid.NewGuid(), Guid.NewGuid()));

            Assert.Equal(ArrayTomoLayerType.Section, loaded.ArrayTomoLayerType);
            Assert.Equal(3, loaded.SectionIndex);
            Assert.Equal(saved.Layers[0].LayerGuid, loaded.Layers[0].LayerGuid);
            Assert.Equal(loaded.Layers.ToList(), loaded.LayerData);   // changes to Layers still reach what is saved

            // a copy saves its own layers and leaves the source's alone
            var copy = new SectionParameters();
            copy.CopyFrom(loaded);
            copy.Layers.Add(new LayerData(Guid.NewGuid(), Guid.NewGuid()));
            Assert.Equal(copy.Layers.ToList(), copy.LayerData);
            // loaded has two entries, the saved one and the one added after loading; the copy's
            // extra entry must not reach it.
            Assert.Equal(2, loaded.LayerData.Count);
        }

        [Fact]
        public void ATileSetArrayNeedsASectionAndAFirstTileSet()
        {
            var f = new PluginFixture();
            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            // With no section, the parameterless overload throws NullReferenceException, which
            // pins its current behaviour.
            Assert.Throws<NullReferenceException>(() => f.TileSetArrayCreationService.CreateTileSetArray());

            var section = AddSection(f, 0, 0);
            // With both HFW values empty, no tile set can be made, so the array group created for
            // it has to be removed again.
            f.Microscope.Hfw = Length.Empty;
            f.TileLayerManager.DefaultTileHfw = Length.Empty;   // no tile set can be made
            f.TileSetArrayCreationService.CreateTileSetArray(section, Pos(0, 0), Um(50), Um(40), Angle.Empty);

            // Only the section group remains under the sample group.
            Assert.Single(sample.Layers);   // the new array group was taken away again
            Assert.Empty(f.ArrayTomoDataService.GetParameters(section).Layers);
        }

        [Fact]
        public void OnlyARegionFullyInsideARotatedSectionCanStartATileSetArray()
        {
            var f = new PluginFixture();
            // Taking origins as centres, this region spans 980 to 1020 by 65 to 95 um.
            var inside = new ViewerDragData(Um(1000).Meters, Um(80).Meters, Um(40), Um(30), Angle.Empty);
            var straddling = new ViewerDragData(Um(1080).Meters, Um(0).Meters, Um(40), Um(30), Angle.Empty);
            // Without any section there is nothing to contain a region.
            Assert.False(f.TileSetArrayCreationService.DragDataIsValidForCreation(inside));   // no sections yet

            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            AddSection(f, 0, 0);
            // Centred at (1000, 0) and turned, the section covers 950 to 1050 by -100 to 100 um,
            // which holds the inside region; checked against the unturned 200 x 100 um outline, Y
            // 65 to 95 would still fit but the test relies on the turned shape.
            var second = AddSection(f, 1000, 0, rotation: 90);   // 100 wide, 200 high once turned

            Assert.Same(second, f.TileSetArrayCreationService.GetSectionThatContainsSelection(inside));
            Assert.Null(f.TileSetArrayCreationService.GetSectionThatContainsSelection(straddling));
        }

        [Fact]
        public void ThePreviewGroupGoesBehindTheSampleArrayGroupWhichItNeeds()
        {
            // Creating the preview group without a sample group throws, on a fixture that is used
            // for nothing else.
            Assert.Throws<InvalidOperationException>(() => new PluginFixture().ArrayTomoLayerCreationService.CreateSectionPreviewLayerGroup());
            var f = new PluginFixture();
            var other = f.Layers.CreateLayerGroup("Other");
            var sample = f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();

            var previews = f.ArrayTomoLayerCreationService.CreateSectionPreviewLayerGroup();

            // The preview group is placed right before the sample group, after any earlier root
            // layer.
            Assert.Equal(new ILayer[] { other, previews, sample }, f.Layers.RootLayers);
        }

        [Fact]
        public void AnAcquiredTileSetLocksItsSectionAndIsSeenWhenItsArrayIsSelected()
        {
            var f = new PluginFixture();
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var section = AddSection(f, 0, 0);
            var array = CreateTileSetArray(f, section);
            // Cast to the concrete TileLayer, since MarkTileAcquired is not reached through
            // ITileLayer here.
            var tileSet = (TileLayer)array.Layers[0];

            f.Selection.SelectLayer(tileSet);
            Assert.True(f.TileSetArrayService.TilesetSelected);
            // Marking one tile acquired is enough to lock the section down to no permissions at
            // all.
            tileSet.MarkTileAcquired(0);
            f.Selection.SelectLayer(array);

            // TilesetSelected follows the current selection: true for the tile set, false once its
            // array group is selected.
            Assert.False(f.TileSetArrayService.TilesetSelected);
            Assert.True(f.TileSetArrayService.AnyTilesetsAcquiredYet);
            Assert.Equal(LayerPermission.None, section.Permissions);
        }

        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 0)]
        [InlineData(1, -30)]
        [InlineData(1, 150)]
        public void RefinementRegionTakesOutTheStageRotationAndFollowsASectionTransform(double scale, double turn)
        {
            var f = new PluginFixture();
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            // Section at (300, 0), 200 x 100, rotated 10 degrees, with a 90-degree stage rotation
            // that the region must take out.
            var section = AddSection(f, 300, 0, rotation: 10, stageRotation: 90);
            var transform = Matrix.Identity;
            transform.Scale(scale, scale);
            // Matrix.Rotate takes degrees; the transform scales first and then turns by the given
            // angle.
            transform.Rotate(turn);
            ((AnnotationLayer)section).ApplyTransform(transform, "test");

            var region = f.RefinementPositioningService.GetTransformedSectionRegionWithAnyStageRotationRemoved(section);

            var radians = turn * Math.PI / 180;
            // Expected values: with the stage rotation removed, (300, 0) sits at (0, 300) scaled
            // by scale and turned by -turn. For scale 1 and turn -30 that is (150, 259.8), 200 x
            // 100 um, R = 130.
            Assert.Equal(new[] { -300 * scale * Math.Sin(radians), 300 * scale * Math.Cos(radians), 200 * scale, 100 * scale, 100 - turn },
                new[] { region.X.Micrometers, region.Y.Micrometers, region.W.Micrometers, region.H.Micrometers, region.R.Degrees }, new Near());
            // Both helpers give the section's own rotation minus the turn (10 - turn), so neither
            // adds the 90-degree stage rotation.
            Assert.Equal(10 - turn, f.ArrayTomoLayerHelper.GetTransformedSectionRegion(section).RotationAngle.Degrees, Precision);
            Assert.Equal(10 - turn, f.ArrayTomoLayerHelper.GetTransformedSectionRegionIgnoringCurrentStageR(section).RotationAngle.Degrees, Precision);
        }

        [Fact]
        public void MathHelperRotatesAPositionAboutAPointAndNormalizesAngles()
        {
            // Turning (20, 10) by 90 degrees about (10, 10): the relative (10, 0) becomes (0, 10),
            // so the result is (10, 20).
            var rotated = MathHelper.AdjustPositionForRotation(Angle.FromDegrees(90), Pos(20, 10, 5), Pos(10, 10));

            AssertAt(10, 20, rotated);
            // The position's R value of 5 degrees is carried through unchanged.
            Assert.Equal(5, rotated.R.Value.Degrees, Precision);
            // -370 plus 360 gives -10, and one more turn gives 350, inside 0 to 360.
            Assert.Equal(350, MathHelper.NormalizeAngleTo360(Angle.FromDegrees(-370)).Degrees, Precision);
        }

        #endregion

        #region Helpers

        private static Length Um(double micrometers)
        {
            return Length.FromMicrometers(micrometers);
        }

        /// <summary>
        /// Builds a stage position in micrometres with no Z; stage rotation is left null unless
        /// given.
        /// </summary>
        private static Position Pos(double xUm, double yUm, double? stageRotation = null)
        {
            return new Position(Um(xUm), Um(yUm), null, stageRotation.HasValue ? Angle.FromDegrees(stageRotation.Value) : (Angle?)null);
        }

        /// <summary>
        /// Every section is 200 x 100 um and goes into the current section group, so a sample array
        /// group must already exist.
        /// </summary>
        private static IAnnotationLayer AddSection(PluginFixture f, double xUm, double yUm, double rotation = 0, double stageRotation = 0)
        {
            return f.ArrayTomoLayerCreationService.CreateSectionLayer(f.ArrayTomoLayerHelper.CurrentSectionGroup, Pos(xUm, yUm),
                Um(200), Um(100), Angle.FromDegrees(rotation), Angle.FromDegrees(stageRotation), f.AnnotationManager);
        }

        /// <summary>A tile set array from a region 10 um right of the first section's center.</summary>
        private static ILayerGroup CreateTileSetArray(PluginFixture f, params IAnnotationLayer[] sections)
        {
            var origin = sections[0].Origin;
            f.TileSetArrayCreationService.CreateTileSetArray(sections[0], Pos(origin.X.Value.Micrometers + 10, origin.Y.Value.Micrometers),
                Um(50), Um(40), Angle.Empty);
            // Relies on creation selecting the new array group, which the type test checks.
            return (ILayerGroup)f.Selection.CurrentLayer;
        }

        /// <summary>A preview per section, linked as SectionPreviewStep links them.</summary>
        private static ITileLayer[] CreatePreviews(PluginFixture f, IAnnotationLayer[] sections)
        {
            var sample = f.ArrayTomoLayerHelper.CurrentSampleArrayGroup;
            var group = f.ArrayTomoLayerCreationService.CreateSectionPreviewLayerGroup();
            f.ArrayTomoWorkflowStateService.SaveSectionPreviewLayergroup(sample, group);
            // Previews are made in section order, so previews[i] belongs to sections[i], and the
            // linking dictionary pairs them by that index.
            var previews = sections.Select(s => f.SectionPreviewTileSetCreator.CreatePreviewWithCurrentMicroscopeSettings(
                s, group, f.SectionPreviewRegionCalculator.CalculateSectionPreviewLocation(s))).ToArray();
            f.ArrayTomoWorkflowStateService.SaveSectionPreviewLinking(sample,
                sections.Zip(previews, (s, p) => new { s, p }).ToDictionary(x => x.s, x => x.p.Guid));
            return previews;
        }

        /// <summary>Does at once what ArrayTomoCleanUpService's one-second timers do, in the order they are started.</summary>
        private static void RunCleanUpTimers(PluginFixture f)
        {
            // The cast reaches the concrete service, whose private methods and timer fields are
            // reached by reflection below.
            var service = (ArrayTomoCleanUpService)f.ArrayTomoCleanUpService;
            // Stopped first so a pending timer cannot run the same step again while it is invoked
            // here.
            StopTimers(service);
            // These private methods are found by name, so renaming them makes GetMethod return
            // null and the Invoke throws.
            foreach (var step in new[] { "CorrectSectionOrder_Execute", "CleanupArrayTomo_Execute", "TrimLayerNames_Execute" })
            {
                typeof(ArrayTomoCleanUpService).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
            }

            // Stopped again so no timer started during the steps fires after the test has moved
            // on.
            StopTimers(service);
        }

        private static void StopTimers(ArrayTomoCleanUpService service)
        {
            // Each System.Timers.Timer field is stopped; the null-conditional skips fields that
            // hold no timer yet.
            foreach (var field in typeof(ArrayTomoCleanUpService).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(fi => fi.FieldType == typeof(System.Timers.Timer)))
            {
                ((System.Timers.Timer)field.GetValue(service))?.Stop();
            }
        }

        private static List<AcquisitionJob> JobsOf(PluginFixture f, IEnumerable<ITileLayer> tileSets)
        {
            // Finds each tile set's job by its Guid; a tile set without a job gives null.
            var jobs = tileSets.Select(t => f.AcquisitionJobDirector.FindJob<AcquisitionJob>(j => j.TileLayerGuid == t.Guid)).ToList();
            // Fails here, rather than later with a NullReferenceException in the caller's asserts.
            Assert.DoesNotContain(null, jobs);
            return jobs;
        }

        private static string[] Names(ILayerGroup group)
        {
            return group.Layers.Select(l => l.DisplayName).ToArray();
        }

        private static void AssertAt(double xUm, double yUm, Position position)
        {
            Assert.Equal(new[] { xUm, yUm }, new[] { position.X.Value.Micrometers, position.Y.Value.Micrometers }, new Near());
        }

        /// <summary>
        /// Tolerance comparer for Assert.Equal on double sequences, passing when values differ by
        /// less than 1e-6.
        /// </summary>
        private class Near : IEqualityComparer<double>
        {
            public bool Equals(double x, double y)
            {
                return Math.Abs(x - y) < 1e-6;
            }

            /// <summary>
            /// Returns a constant so that values which are near but unequal never end up in
            /// different hash buckets; comparison is left to Equals.
            /// </summary>
            public int GetHashCode(double value)
            {
                return 0;
            }
        }

        #endregion
    }
}
