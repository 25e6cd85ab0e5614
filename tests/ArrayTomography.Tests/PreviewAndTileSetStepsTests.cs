/*
 * Drives the section preview, tile-set creation and tile-set acquisition steps of the array
 * tomography workflow through their view models on a shared PluginFixture. The tests then check
 * the layers, lookup table, dialogs and job queue that these steps leave behind. StartOnPreviews
 * starts a selectable workflow together with the preview step's view model.
 * StartWithTemplatePreview adds a template preview on the first section, created and by default
 * acquired. OpenAcquireTileSetArrays moves the workflow on twice before it builds its view model.
 * Dialog replies are queued on the fixture before the command that asks for them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow;
using Xunit;
using static ArrayTomography.Tests.WorkflowTests;
using static Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace ArrayTomography.Tests
{
    /// <summary>SectionPreviewStep, CreateTileSetArraysStep and AcquireTileSetsStep, each opened by the workflow.</summary>
    public class PreviewAndTileSetStepsTests
    {
        [Fact]
        public void CreateSectionPreview_MakesThePreviewOfTheSelectedSectionAndShowsIt()
        {
            // Without any MoveNext the preview step is the open one; the tile-set tests move on
            // once or twice to reach their steps.
            var (f, sections, vm) = StartOnPreviews(2);
            // The command works on the selected layer, so a section must be selected first. The
            // preview is then filed under sections[0] in the lookup table.
            f.Selection.SelectLayer(sections[0]);

            vm.CreateSectionPreviewCommand.Execute(null);

            var preview = f.SectionPreviewStep.TemplateSectionPreview;
            Assert.NotNull(preview);
            Assert.Same(f.Workflow.ATSectionPreviewGroup, f.Layers.FindParent(preview.Guid));
            Assert.Equal(preview.Guid, f.Workflow.GetSectionPreviewLUT()[sections[0]]);
            // The viewer is centred on the new preview layer, not on the section it belongs to.
            Assert.Same(preview, f.Viewer.LastCenteredLayer);
            Assert.Equal("Target Section: " + sections[0].DisplayName, vm.SelectedSectionText);
        }

        [Fact]
        public void AcquireAndResetSectionPreview_AcquireThePreviewThenClearIt()
        {
            var (f, sections, vm) = StartOnPreviews(2);
            f.Selection.SelectLayer(sections[0]);
            vm.CreateSectionPreviewCommand.Execute(null);
            var preview = f.SectionPreviewStep.TemplateSectionPreview;

            // Acquiring marks every tile of the template acquired and sets the first-preview flag.
            // The reset below clears both.
            vm.AcquireSectionPreviewCommand.Execute(null);
            Assert.True(preview.AllTilesAreAcquired);
            Assert.True(vm.FirstSectionPreviewCompleted);

            vm.ResetSectionPreviewCommand.Execute(null);
            Assert.False(preview.HasAcquiredTiles);
            Assert.False(vm.FirstSectionPreviewCompleted);
            // the host logs each command by its own name
            Assert.Equal(nameof(vm.ResetSectionPreviewCommand), ((Maps.Plugins.ViewModels.MapsCommand)vm.ResetSectionPreviewCommand).Name);
        }

        [Fact]
        public void AcquireRemainingPreviews_CopiesTheTemplateToEveryOtherSectionAndAcquiresThem()
        {
            // Three sections, with an acquired template preview on sections[0], so two copies are
            // expected.
            var (f, sections, vm) = StartWithTemplatePreview(3);

            vm.AcquireRemainingPreviewsCommand.Execute(null);

            var lut = f.Workflow.GetSectionPreviewLUT();
            // The keys are compared sorted by Guid because a dictionary's key order is not fixed.
            // Every section, the template's included, ends up with a preview.
            Assert.Equal(sections.OrderBy(s => s.Guid), lut.Keys.OrderBy(s => s.Guid));
            Assert.All(lut.Values, g => Assert.True(((ITileLayer)f.Layers.FindLayer(g)).AllTilesAreAcquired));
            Assert.Equal(100.0, vm.AllPreviewsProgress);
            Assert.True(vm.AllSectionPreviewsCompleted);
        }

        /// <summary>
        /// Yes leaves only the template's entry (1 of 3). No keeps the template and both copies
        /// (3).
        /// </summary>
        [Theory]
        [InlineData(Result.Yes, 1)]
        [InlineData(Result.No, 3)]
        public void ResetPreviews_DeletesAllButTheTemplatePreviewOnlyOnYes(Result reply, int left)
        {
            var (f, sections, vm) = StartWithTemplatePreview(3);
            vm.AcquireRemainingPreviewsCommand.Execute(null);
            // Captured before the reset so the copies can still be looked up by Guid afterwards.
            var others = f.SectionPreviewStep.RemainingPreviews;
            // The fixture's dialog service answers the next dialog with this reply.
            f.Dialogs.EnqueueReply(reply);

            vm.ResetPreviewsCommand.Execute(null);

            Assert.Equal(ButtonPreset.YesNo, f.Dialogs.Dialogs.Single(d => d.Title == "Delete Previews").ButtonPreset);
            Assert.Equal(left, f.Workflow.GetSectionPreviewLUT().Count);
            // With Yes every copy layer is gone. With No, not all of them are gone.
            Assert.Equal(left == 1, others.All(p => f.Layers.FindLayer(p.Guid) == null));
            Assert.NotNull(f.Layers.FindLayer(f.SectionPreviewStep.TemplateSectionPreview.Guid));
        }

        [Fact]
        public void CenterViewOnSection_CentresTheViewerOnTheSelectedSection()
        {
            var (f, sections, vm) = StartOnPreviews(2);
            f.Selection.SelectLayer(sections[1]);

            vm.CenterViewOnSectionCommand.Execute(null);

            Assert.Same(sections[1], f.Viewer.LastCenteredLayer);
        }

        /// <summary>
        /// Previews that are left unacquired still let the step complete, but they set
        /// SkipRefinementProcess. Acquiring them leaves it false. With acquire false, even the
        /// template is not acquired.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void PreviewsLeftUnacquired_SkipTheRefinement(bool acquire, bool skip)
        {
            var (f, sections, vm) = StartWithTemplatePreview(2, acquire);
            if (acquire)
            {
                vm.AcquireRemainingPreviewsCommand.Execute(null);
            }

            // Called directly to re-evaluate the step after the commands have run.
            f.SectionPreviewStep.DetermineStepState();

            Assert.True(f.SectionPreviewStep.IsCompleted);
            Assert.Equal(skip, f.Workflow.SkipRefinementProcess);
        }

        [Fact]
        public async Task CreateTileSetPerSection_MakesATileSetArrayWithOneTileSetInEverySection()
        {
            var f = new PluginFixture();
            var sections = CreateSections(f, 3);
            var workflow = CreateSelectableWorkflow(f);
            // as ArrayTomoPlugin.CreateArrayTomoWorkflow builds it
            var vm = new CreateTileSetsViewModel(f.CreateTileSetArraysStep, f.CreateTileSetArrayControlViewModel());
            f.WorkflowService.StartWorkflow(workflow);
            // One MoveNext moves from the preview step to the tile-set creation step.
            workflow.MoveNext();
            Assert.True(vm.CanCreateTileSets);

            vm.CreateTileSetPerSectionCommand.Execute(null);
            // The command is asynchronous. Awaiting its ExecutionTask makes sure every tile set
            // exists before the asserts.
            await ((Maps.Plugins.ViewModels.MapsAsyncCommand)vm.CreateTileSetPerSectionCommand).ExecutionTask;

            var array = Assert.Single(TileSetArrays(f));
            var tileSets = array.Layers.OfType<ITileLayer>().ToList();
            // Mapping each tile set back to its section and sorting by section index must give the
            // three sections once each: one tile set per section.
            Assert.Equal(sections, tileSets.Select(t => f.ArrayTomoLayerHelper.FindSectionThatHasTileLayer(t)).OrderBy(s => sections.IndexOf(s)));
            // The progress dialog's last description counts the tile sets made out of the total.
            Assert.Equal("Creating: 3 / 3", ((IProgressDialogViewModel<IProgressContentViewModel>)f.Dialogs.Dialogs.Single(d => d.Title == "Creating tile sets").Content).Content.Description);
            // TileSetsCreated is read only after the step state has been re-evaluated.
            f.CreateTileSetArraysStep.DetermineStepState();
            Assert.True(vm.TileSetsCreated);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AcquireTileSetArrays_QueuesTheTileSetsInTheArraysOrder_SectionBySectionOrArrayByArray(bool bySection)
        {
            var f = new PluginFixture();
            var sections = CreateSections(f, 2);
            var vm = OpenAcquireTileSetArrays(f);
            // Each call adds one array, with one tile set in each of the two sections.
            f.TileSetArrayCreationService.CreateTileSetArray();
            f.TileSetArrayCreationService.CreateTileSetArray();
            var arrays = TileSetArrays(f);
            Assert.Equal(2, vm.OrderedTileSetArrays.Count);

            // Trace, starting from [arrays[0], arrays[1]]. SendBack on the first gives [arrays[1],
            // arrays[0]]. BringForward on the second restores the original order. SendBack again
            // leaves arrays[1] first. Displayed names carry a rank prefix such as "1. ".
            vm.SendBackCommand.Execute(vm.OrderedTileSetArrays[0]);
            Assert.Equal("1. " + arrays[1].DisplayName, vm.OrderedTileSetArrays[0].DisplayName);
            vm.BringForwardCommand.Execute(vm.OrderedTileSetArrays[1]);
            Assert.Equal("1. " + arrays[0].DisplayName, vm.OrderedTileSetArrays[0].DisplayName);
            vm.SendBackCommand.Execute(vm.OrderedTileSetArrays[0]);
            // By section, each section takes one tile set from arrays[1] and then from arrays[0].
            // By array, all of arrays[1] comes before arrays[0].
            vm.AcquireBySection = bySection;
            vm.AcquireTileSetArraysCommand.Execute(null);

            // Finds the tile set of array a that lies in section s. Single fails if there is not
            // exactly one.
            Guid TileSet(ILayerGroup a, IAnnotationLayer s) => a.Layers.OfType<ITileLayer>().Single(t => f.ArrayTomoLayerHelper.FindSectionThatHasTileLayer(t) == s).Guid;
            var expected = bySection
                ? sections.SelectMany(s => new[] { arrays[1], arrays[0] }.Select(a => TileSet(a, s))).ToList()
                : new[] { arrays[1], arrays[0] }.SelectMany(a => sections.Select(s => TileSet(a, s))).ToList();
            // Only scheduled jobs count. The i-th expected Guid must be contained in the i-th
            // queued job.
            var queued = f.AcquisitionJobDirector.QueuedJobs.Where(j => j.IsScheduled).Cast<IAcquisitionJob>().ToList();
            Assert.Equal(expected.Count, queued.Count);
            Assert.All(expected.Zip(queued, (g, j) => j.Contains(g)), b => Assert.True(b));
        }

        [Fact]
        public void AcquireTileSetArrays_JobRunningStaysUntilTheHostTakesTheJobsOutOfTheQueue()
        {
            var f = new PluginFixture();
            CreateSections(f, 2);
            var vm = OpenAcquireTileSetArrays(f);
            f.TileSetArrayCreationService.CreateTileSetArray();
            vm.AcquireTileSetArraysCommand.Execute(null);
            // Starting the director while the jobs are queued turns JobRunning on.
            f.AcquisitionJobDirector.Start();
            Assert.True(vm.JobRunning);

            // Taking the jobs out of the queue is what turns JobRunning off again.
            f.AcquisitionJobDirector.DequeueJobs(f.AcquisitionJobDirector.QueuedJobs);

            Assert.False(vm.JobRunning);
        }

        private static AcquireTileSetArraysViewModel OpenAcquireTileSetArrays(PluginFixture f)
        {
            // Two MoveNext calls pass the preview and creation steps and open the acquisition
            // step.
            var workflow = CreateSelectableWorkflow(f);
            f.WorkflowService.StartWorkflow(workflow);
            workflow.MoveNext();
            workflow.MoveNext();
            // built once its step is open: its list refresh on opening goes through WPF's Application.Current
            return new AcquireTileSetArraysViewModel(f.AcquireTileSetsStep);
        }

        private static (PluginFixture, List<IAnnotationLayer>, SectionPreviewStepViewModel) StartOnPreviews(int sectionCount)
        {
            // Each call builds a fresh fixture, so the tests share no layers or queued dialogs.
            var f = new PluginFixture();
            var sections = CreateSections(f, sectionCount);
            var workflow = CreateSelectableWorkflow(f);
            // as ArrayTomoPlugin.CreateArrayTomoWorkflow builds it
            var vm = new SectionPreviewStepViewModel(f.SectionPreviewStep, f.SystemLock);
            f.WorkflowService.StartWorkflow(workflow);
            return (f, sections, vm);
        }

        private static (PluginFixture, List<IAnnotationLayer>, SectionPreviewStepViewModel) StartWithTemplatePreview(int sectionCount, bool acquire = true)
        {
            // The template is always made on sections[0], so the copies go to sections[1] onwards.
            var (f, sections, vm) = StartOnPreviews(sectionCount);
            f.Selection.SelectLayer(sections[0]);
            vm.CreateSectionPreviewCommand.Execute(null);
            if (acquire)
            {
                vm.AcquireSectionPreviewCommand.Execute(null);
            }

            return (f, sections, vm);
        }

        private static List<ILayerGroup> TileSetArrays(PluginFixture f)
        {
            // Tile-set arrays are the child groups of the current sample array group that the type
            // service identifies as TilesetArrayGroup. Other child groups are skipped.
            return f.ArrayTomoLayerHelper.CurrentSampleArrayGroup.Layers.OfType<ILayerGroup>()
                .Where(g => f.ArrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(g) == ArrayTomoLayerType.TilesetArrayGroup).ToList();
        }
    }
}
