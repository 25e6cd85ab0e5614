/*
 * Tests the section-definition and section-ordering steps of the array tomography workflow. Each
 * test builds a PluginFixture, creates sections and a workflow through the shared WorkflowTests
 * helpers, and then drives the steps' view-model commands. The fixture's viewer interaction is
 * primed with stage points, straight lines or freehand lines before a command runs, and the
 * command consumes each queued answer. Cancelling pending requests ends a placement or tool that
 * is still waiting for input. Dialog replies are queued the same way before the dialog opens, and
 * each test then checks layers, ordered lists, completion flags and viewer state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow;
using Xunit;
using static ArrayTomography.Tests.WorkflowTests;
using static Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace ArrayTomography.Tests
{
    /// <summary>
    /// SectionDefinitionStep and OrderSectionsStep, driven through their view models' commands; the workflow cannot
    /// select them under Mono (WPF hot-key handlers), so the tests call DetermineStepState and OnStepCompleted directly.
    /// Defining the template and running the finder hand a BitmapSource to the host: compiled only.
    /// </summary>
    public class SectionStepsTests
    {
        [Fact]
        public async Task ManuallyPlaceSection_CreatesASectionOfTheTemplateSizeAtTheStagePoint()
        {
            var f = new PluginFixture();
            // The single existing section is the template whose width and height the placed
            // section must copy, so the placed one becomes the second layer of the section group
            // with section index 2.
            var template = CreateSections(f, 1)[0];
            var workflow = f.CreateWorkflow();
            var vm = CreateSectionDefinitionViewModel(f);
            // Prepares the step before the command runs; the stage point is queued next so the
            // placement finds its answer already waiting.
            f.SectionDefinitionStep.DetermineStepState();
            f.ViewerInteraction.AnswerStagePoint(new ViewerStagePositionEventArgs(new Position(3e-3, 1e-3), Angle.FromDegrees(0)));

            vm.ManuallyPlaceSectionCommand.Execute(null);

            var placed = (IAnnotationLayer)f.ArrayTomoLayerHelper.CurrentSectionGroup.Layers[1];
            Assert.Equal(2, f.ArrayTomoDataService.GetParameters(placed).SectionIndex);
            Assert.Equal(template.Width, placed.Width);
            Assert.Equal(template.Height, placed.Height);
            // Nine decimal places in metres compares the x position to within a nanometre, leaving
            // room for floating-point error in the stage conversion.
            Assert.Equal(3e-3, placed.StagePosition.X.Value.Meters, 9);
            Assert.Contains(placed, workflow.FoundSections);
            Assert.True(f.SectionDefinitionStep.IsCompleted);
            // Without the hot key the placement ends after one point, so no request is left open
            // in the viewer.
            Assert.False(f.ViewerInteraction.HasPendingRequest);

            // a placement cancelled in the viewer gives the viewer back its default control and layer selection
            var resets = f.ViewerInteraction.ResetToDefaultControlCount;
            // Not awaited yet, so the test can see layer selection switched off while the
            // placement waits for a stage point that never comes.
            var placing = f.SectionDefinitionStep.ManuallyPlaceSection();
            Assert.False(f.Viewer.LayerSelectionEnabled);
            f.ViewerInteraction.CancelPendingRequests();
            await placing;
            Assert.True(f.Viewer.LayerSelectionEnabled);
            // The count is read before this placement, so exactly one reset must come from the
            // cancellation.
            Assert.Equal(resets + 1, f.ViewerInteraction.ResetToDefaultControlCount);
        }

        [Fact]
        public async Task ManuallyPlaceSection_WithTheHotKeyHeld_PlacesEveryPointInTheSectionGroupWithItsIndex()
        {
            var f = new PluginFixture();
            CreateSections(f, 1);
            f.CreateWorkflow();
            var step = f.SectionDefinitionStep;
            step.DetermineStepState();
            // With the hot key held the placement keeps asking for points: both queued points are
            // used, and a third request stays pending until it is cancelled.
            step.HotKeyPressing = true;
            f.ViewerInteraction.AnswerStagePoint(new ViewerStagePositionEventArgs(new Position(2e-3, 0.0), Angle.FromDegrees(0)));
            f.ViewerInteraction.AnswerStagePoint(new ViewerStagePositionEventArgs(new Position(4e-3, 0.0), Angle.FromDegrees(0)));

            var placing = step.ManuallyPlaceSection();
            Assert.True(f.ViewerInteraction.HasPendingRequest);
            f.ViewerInteraction.CancelPendingRequests();
            await placing;

            var sections = f.ArrayTomoLayerHelper.CurrentSectionGroup.Layers.Cast<IAnnotationLayer>().ToList();
            // The template keeps index 1, and the two placed sections follow as 2 and 3 in the
            // order their points were answered.
            Assert.Equal(new[] { 1, 2, 3 }, sections.Select(s => f.ArrayTomoDataService.GetParameters(s).SectionIndex));
            // Rounding to nine decimals removes floating-point noise so the whole sequence can be
            // compared exactly: 0 for the template, then 2 mm and 4 mm.
            Assert.Equal(new[] { 0.0, 2e-3, 4e-3 }, sections.Select(s => System.Math.Round(s.StagePosition.X.Value.Meters, 9)));
        }

        [Theory]
        [InlineData(Result.Ok, true)]
        [InlineData(Result.Cancel, false)]
        public async Task WipeAllData_AsksFirstAndRemovesTheSampleGroupOnlyOnOk(Result reply, bool removed)
        {
            var f = new PluginFixture();
            CreateSections(f, 2);
            var sample = f.ArrayTomoLayerHelper.CurrentSampleArrayGroup;
            f.CreateWorkflow();
            // The reply is queued before WipeAllData so the confirmation dialog receives it.
            f.Dialogs.EnqueueReply(reply);

            await f.SectionDefinitionStep.WipeAllData();

            // Single also proves the confirmation is shown exactly once.
            Assert.Equal(ButtonPreset.OkCancel, f.Dialogs.Dialogs.Single(d => d.Title == "Clear Existing Data").ButtonPreset);
            // The sample group was captured before the wipe; it is gone from the layer tree only
            // when the user answered Ok.
            Assert.Equal(removed, f.Layers.FindLayer(sample.Guid) == null);
        }

        [Fact]
        public void SelectAndClearAllSearchImages_SelectEveryAcquiredImageThenNone()
        {
            var f = new PluginFixture();
            var workflow = f.CreateWorkflow();
            var vm = CreateSectionDefinitionViewModel(f);
            var overviews = f.Layers.CreateLayerGroup("Overviews");
            // Both acquired tile layers sit under one group, which is why the view model lists a
            // single overview image with the tiles as its children.
            var tiles = Enumerable.Range(0, 2).Select(i => AddAcquiredTileLayer(f, overviews, "Overview " + i)).ToList();
            f.SectionDefinitionStep.DetermineStepState();
            Assert.Single(vm.OverviewImages);

            vm.SelectAllSearchImagesCommand.Execute(null);
            // Select-all puts every acquired tile into the workflow's search images, in the order
            // they were added.
            Assert.Equal(tiles, workflow.SelectedSearchImages.Select(s => s.Layer));
            Assert.True(vm.OverviewImages[0].Selected);

            vm.ClearAllSearchImagesCommand.Execute(null);
            Assert.Empty(workflow.SelectedSearchImages);
            Assert.False(f.SectionDefinitionStep.IsLayerSelected(tiles[0]));
            // Index 1 is the second tile, so clearing also deselects children and not just the
            // parent entry.
            Assert.False(vm.OverviewImages[0].ChildOverviewImages[1].Selected);
        }

        [Theory]
        [InlineData(Result.Ok, 0.6, 300)]
        [InlineData(Result.Cancel, 0.9, 5)]
        public void ShowOptions_DefaultsChosenInTheDialog_ReachTheFinderOnlyOnOk(Result reply, double threshold, int limit)
        {
            var f = new PluginFixture();
            f.CreateWorkflow();
            var step = f.SectionDefinitionStep;
            var vm = CreateSectionDefinitionViewModel(f);
            var settings = vm.SectionFinderSettingsViewModel;
            // Non-default values: Ok must replace them with the defaults (0.6 and 300), while
            // Cancel must leave 0.9 and 5 in place.
            step.SearchThreshold = 0.9;
            step.FoundSectionsLimit = 5;
            // the dialog opens once ShowSettings has copied the finder's values: the user then presses Defaults
            var pressed = false;
            // Runs while ShowSettings copies the step's values into the dialog; the flag stops the
            // reset's own SearchThreshold change from pressing Defaults a second time.
            settings.PropertyChanged += (s, e) =>
            {
                if (!pressed && e.PropertyName == "SearchThreshold")
                {
                    pressed = true;
                    // The limit already holds 5 when the threshold arrives, which shows the limit
                    // is copied first, so the reset overwrites both copied values.
                    Assert.Equal(5, settings.FoundSectionsLimit);
                    settings.ResetSearchDefaultsCommand.Execute(null);
                }
            };
            f.Dialogs.EnqueueReply(reply);

            vm.ShowOptionsCommand.Execute(null);

            Assert.True(pressed);
            Assert.Equal(threshold, step.SearchThreshold);
            Assert.Equal(limit, step.FoundSectionsLimit);
        }

        [Theory]
        [InlineData(-0.2e-3)]
        [InlineData(0.2e-3)] // only the line's end lies in the first section
        public void LineTool_OrdersTheSectionsTheLineCrosses(double lineEnd)
        {
            var f = new PluginFixture();
            var sections = CreateSections(f, 3);
            var (step, vm) = CreateOrderSections(f);
            // The line runs from x = 2.2 mm back toward the origin along y = 0, so it meets the
            // sections in the reverse of their creation order.
            f.ViewerInteraction.AnswerLineSelection(new LineSelectionDetails(Line(2.2e-3, lineEnd)));

            vm.UseLineOrderToolCommand.Execute(null);

            Assert.Equal(new[] { sections[2], sections[1], sections[0] }, step.OrderedList);
            // Ordering rewrites each section's Notes with its 1-based position in the ordered
            // list.
            Assert.Equal(new[] { "1", "2", "3" }, step.OrderedList.Select(s => s.Notes));
            Assert.Equal(new[] { sections[2].Guid, sections[1].Guid, sections[0].Guid }, vm.OrderedList.Select(i => i.SectionId));
            Assert.True(vm.AllSectionsOrdered);
            Assert.True(step.IsCompleted);
            // The line tool ends after one line, unlike the freeform tool, which stays active.
            Assert.False(vm.LineOrdering);
        }

        [Fact]
        public async Task FreeformTool_OrdersTheCrossedSectionsUntilTheDefaultToolEndsIt()
        {
            var f = new PluginFixture();
            var sections = CreateSections(f, 3);
            var (step, vm) = CreateOrderSections(f);
            // The stroke from -0.2 mm to 1.2 mm covers only the first two sections and leaves the
            // third unordered.
            f.ViewerInteraction.AnswerFreeHandLine(new FreeHandLineDetails(Line(-0.2e-3, 1.2e-3)));

            vm.UseFreeformOrderToolCommand.Execute(null);

            Assert.Equal(new[] { sections[0], sections[1] }, step.OrderedList);
            Assert.Equal(new[] { sections[2] }, step.UnorderedList);
            Assert.False(step.IsCompleted);
            Assert.True(vm.FreeformOrdering);
            // The freeform tool is still waiting for another stroke, so the step stays incomplete.
            Assert.True(f.ViewerInteraction.HasPendingRequest);

            // The default tool cancels the waiting stroke request; awaiting the freeform command's
            // ExecutionTask lets its loop finish before the flags are checked.
            vm.UseDefaultToolCommand.Execute(null);
            await ((Maps.Plugins.ViewModels.MapsAsyncCommand)vm.UseFreeformOrderToolCommand).ExecutionTask;

            Assert.False(vm.FreeformOrdering);
            Assert.False(f.ViewerInteraction.HasPendingRequest);
        }

        [Fact]
        public void MoveSectionDownAndUp_SwapTheSelectedSectionWithItsNeighbour()
        {
            var f = new PluginFixture();
            var s = CreateSections(f, 3);
            var (step, vm) = CreateOrderSections(f);
            f.ViewerInteraction.AnswerLineSelection(new LineSelectionDetails(Line(2.2e-3, -0.2e-3)));
            vm.UseLineOrderToolCommand.Execute(null);
            // The first ordered item is s[2], because the line ran from the last section to the
            // first.
            vm.SelectedOrderedListItem = vm.OrderedList[0];

            // Moving down swaps the selected section with the one after it: [s2, s1, s0] becomes
            // [s1, s2, s0], and the Notes are renumbered.
            vm.MoveSectionDownCommand.Execute(null);
            Assert.Equal(new[] { s[1], s[2], s[0] }, step.OrderedList);
            Assert.Equal(new[] { "1", "2", "3" }, step.OrderedList.Select(x => x.Notes));
            Assert.Equal(s[2].Guid, vm.SelectedOrderedListItem.SectionId);
            // The selection follows the moved section, both in the view model and in the viewer's
            // current layer.
            Assert.Same(s[2], f.Selection.CurrentLayer);

            // Moving s[2] up from position 2 swaps it back to the front.
            vm.MoveSectionUpCommand.Execute(null);
            Assert.Equal(new[] { s[2], s[1], s[0] }, step.OrderedList);
        }

        [Fact]
        public void ResetOrder_PutsEverySectionBackUnordered()
        {
            var f = new PluginFixture();
            var sections = CreateSections(f, 3);
            var (step, vm) = CreateOrderSections(f);
            f.ViewerInteraction.AnswerLineSelection(new LineSelectionDetails(Line(2.2e-3, -0.2e-3)));
            vm.UseLineOrderToolCommand.Execute(null);

            vm.ResetOrderCommand.Execute(null);

            Assert.Empty(step.OrderedList);
            // Reset returns every section to the unordered list in creation order and clears the
            // workflow's ordered flag.
            Assert.Equal(sections, step.UnorderedList);
            Assert.True(vm.NoSectionsOrdered);
            Assert.False(step.IsCompleted);
            Assert.False(f.Workflow.HasOrderedSections);
        }

        [Fact]
        public void LeavingTheStep_MovesTheSectionLayersIntoTheOrder_WhichSurvivesComingBack()
        {
            var f = new PluginFixture();
            var s = CreateSections(f, 3);
            var (step, vm) = CreateOrderSections(f);
            f.ViewerInteraction.AnswerLineSelection(new LineSelectionDetails(Line(2.2e-3, -0.2e-3)));
            vm.UseLineOrderToolCommand.Execute(null);

            // Invoke, from WorkflowTests, calls the non-public OnStepCompleted by name, the way
            // leaving the step would.
            Invoke(step, "OnStepCompleted");

            var expected = new[] { s[2], s[1], s[0] };
            // Completing the step rewrites the section group's layer order to match the ordered
            // list.
            Assert.Equal(expected, f.ArrayTomoLayerHelper.CurrentSectionGroup.Layers.Cast<IAnnotationLayer>());
            Assert.True(f.Workflow.HasOrderedSections);
            // Entering the step again rebuilds both lists from the group's layer order, so the
            // saved order comes back fully ordered.
            step.DetermineStepState();
            Assert.Equal(expected, step.OrderedList);
            Assert.Empty(step.UnorderedList);
            Assert.True(step.IsCompleted);
        }

        private static SectionDefinitionStepViewModel CreateSectionDefinitionViewModel(PluginFixture f)
        {
            // as ArrayTomoPlugin.CreateArrayTomoWorkflow builds it
            return new SectionDefinitionStepViewModel(f.SectionDefinitionStep, f.Dispatcher, f.Dialogs, f.ViewLookup, f.LoggingService);
        }

        private static (Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.OrderSectionsStep, OrderSectionsStepViewModel) CreateOrderSections(PluginFixture f)
        {
            // The workflow is created first so the fixture's order step exists for the view model
            // to wrap.
            f.CreateWorkflow();
            // as ArrayTomoPlugin.CreateArrayTomoWorkflow builds it
            var vm = new OrderSectionsStepViewModel(f.OrderSectionsStep, f.Dispatcher, f.ArrayTomoLayerHelper, f.Dialogs, f.LoggingService);
            // Fills the step's ordered and unordered lists after the view model is built and
            // before any tool runs.
            f.OrderSectionsStep.DetermineStepState();
            return (f.OrderSectionsStep, vm);
        }

        /// <summary>A straight line along y = 0 from x1 to x2 (metres), as the viewer hands it on.</summary>
        private static List<Position> Line(double x1, double x2)
        {
            // The middle point is the midpoint; for x1 = 2.2 mm and x2 = -0.2 mm it lies at 1.0
            // mm.
            return new List<Position> { new Position(x1, 0.0), new Position((x1 + x2) / 2, 0.0), new Position(x2, 0.0) };
        }

        /// <summary>
        /// Adds a 200 µm square tile layer at the origin under parent and marks all its tiles
        /// acquired, so it counts as an acquired overview image.
        /// </summary>
        private static TileLayer AddAcquiredTileLayer(PluginFixture f, ILayerGroup parent, string name)
        {
            var tile = new TileLayer(name, new Position(0.0, 0.0), Length.FromMicrometers(200), Length.FromMicrometers(200),
                Angle.FromDegrees(0), Length.FromMicrometers(100), f.TileLayerManager);
            f.Layers.AddLayer(tile, parent);
            tile.MarkAllTilesAcquired();
            return tile;
        }
    }
}
