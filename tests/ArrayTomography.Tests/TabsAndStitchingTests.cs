/*
 * Drives the tile set array tab, stitching during acquisition, the stitch-all adjustment job
 * engine and Stitch All through a shared PluginFixture. Effects are checked on layers, section
 * parameters, job directors, recorded dialogs and the file system. Tests build sections and a
 * selected array with NewTileSetArray, then act through commands. Dialog replies are queued on the
 * fixture before the command runs, because the command consumes them while it executes. Slider
 * updates and processing jobs finish asynchronously, so tests poll with WaitFor or WaitUntilIdle,
 * each limited to ten seconds. Dispose removes the fixture's temp folder, where result folders and
 * tifs are written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Maps.Common.PerseusBase;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Services.UI;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Jobs;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels;
using SystemInterface.Diagnostics;
using SystemWrapper.Diagnostics;
using Xunit;

namespace ArrayTomography.Tests
{
    /// <summary>The tile set array tab (also the layer-tree group menu), stitch during acquisition, the
    /// StitchAllAdjustmentJobEngine and Stitch All.</summary>
    public class TabsAndStitchingTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets a fresh fixture, and
        /// Dispose runs after each test.
        /// </summary>
        private readonly PluginFixture f = new PluginFixture();

        public void Dispose()
        {
            // Directory.Delete throws when the folder is absent; the recursive flag also removes
            // written tifs and subfolders.
            if (Directory.Exists(f.TempFolder))
            {
                Directory.Delete(f.TempFolder, true);
            }
        }

        #region Tile set array tab

        [Fact]
        public void Copy_CopiesTheArrayUnderTheNewNameIntoEverySection()
        {
            var vm = f.CreateTileSetArrayControlViewModel();
            var original = NewTileSetArray(f, 3);
            // Answers the name prompt that the copy command shows.
            f.Dialogs.StringReply = "Copy A";

            vm.CopyTilesetArrayCommand.Execute(null);

            // The copy is found by display name among the layer groups of the sample array group.
            var copy = f.ArrayTomoLayerHelper.CurrentSampleArrayGroup.Layers.OfType<ILayerGroup>().Single(g => g.DisplayName == "Copy A");
            // Tile set names are the new name plus a four-digit, one-based index, so three
            // sections give -0001 to -0003.
            Assert.Equal(new[] { "Copy A-0001", "Copy A-0002", "Copy A-0003" }, copy.Layers.Select(l => l.DisplayName));
            // Each section's parameters must gain a layer record whose parent is the copied group.
            Assert.All(f.ArrayTomoLayerHelper.GetAllSections(),
                s => Assert.Contains(f.ArrayTomoDataService.GetParameters(s).Layers, d => d.ParentLayerGuid == copy.Guid));
            Assert.Equal(3, original.Layers.Count);
            // After finishing, the progress text reads done over total: three of three sections
            // here.
            Assert.Equal("Copying: 3 / 3", ((IProgressDialogViewModel<IProgressContentViewModel>)f.Dialogs.Dialogs.Single(d => d.Title == "Copying").Content).Content.Description);
        }

        [Fact]
        public void Copy_CancelledAtTheNamePrompt_CopiesNothing()
        {
            var vm = f.CreateTileSetArrayControlViewModel();
            NewTileSetArray(f, 2);
            // Cancel at the name prompt aborts the copy.
            f.Dialogs.EnqueueReply(MessageDialog.Result.Cancel);

            vm.CopyTilesetArrayCommand.Execute(null);

            // Apart from the section group, only the original array may remain under the sample
            // array group, so no copy was added.
            Assert.Single(f.ArrayTomoLayerHelper.CurrentSampleArrayGroup.Layers, l => l.DisplayName != f.ArrayTomoLayerHelper.CurrentSectionGroup.DisplayName);
        }

        [Theory]
        [InlineData(MessageDialog.Result.Ok, false)]
        [InlineData(MessageDialog.Result.Cancel, true)]
        public void ResetTileSets_ResetsEveryTileSetOnlyAfterOk(MessageDialog.Result reply, bool acquiredAfter)
        {
            var vm = f.CreateTileSetArrayControlViewModel();
            var array = NewTileSetArray(f, 2);
            // Acquiring both tile sets gives the reset something to clear, and while they are
            // acquired the stitch-during-acquisition settings are disabled.
            f.AcquisitionRequests.RequestAcquisition(array.Layers.Select(l => l.Guid));
            Assert.False(vm.ParallelStitchAllSettingsVM.StitchDuringAcquisitionSettingsEnabled);
            // Ok confirms the reset; Cancel must leave the acquired tiles in place.
            f.Dialogs.EnqueueReply(reply);

            vm.ResetContainedTilesetsCommand.Execute(null);

            Assert.All(array.Layers.Cast<ITileLayer>(), t => Assert.Equal(acquiredAfter, t.HasAcquiredTiles));
            // Those settings are enabled again only once nothing in the array is acquired.
            Assert.Equal(!acquiredAfter, vm.ParallelStitchAllSettingsVM.StitchDuringAcquisitionSettingsEnabled);
        }

        [Fact]
        public void QueueAndDequeue_ScheduleAndUnscheduleTheArraysAcquisitionJobs()
        {
            var vm = f.CreateTileSetArrayControlViewModel();
            var array = NewTileSetArray(f, 3);

            // Queuing schedules one acquisition job per tile set, three here, and moves the
            // director to Loaded.
            vm.QueueTileSetArrayCommand.Execute(null);
            Assert.Equal(3, JobsOf(array).Count(j => j.IsScheduled));
            Assert.Equal(JobState.Loaded, f.AcquisitionJobDirector.State);

            // Dequeuing unschedules all three jobs and returns the director to Idle.
            vm.DeQueueTileSetArrayCommand.Execute(null);
            Assert.Equal(3, JobsOf(array).Count(j => !j.IsScheduled));
            Assert.Equal(JobState.Idle, f.AcquisitionJobDirector.State);
        }

        [Fact]
        public void EditOptionsMode_IsSetOnTheArrayServiceAndKeptWhenAnotherArrayIsSelected()
        {
            var vm = f.CreateTileSetArrayControlViewModel();
            var first = NewTileSetArray(f, 2);
            // Creating a second array selects it, so selecting the first afterwards checks that
            // the mode survives a selection change.
            f.TileSetArrayCreationService.CreateTileSetArray();
            var changed = 0;
            // Counts only notifications for ApplyChangesMode.
            vm.PropertyChanged += (s, e) => changed += e.PropertyName == nameof(vm.ApplyChangesMode) ? 1 : 0;

            vm.ApplyChangesMode = ApplyChangesOption.Following;
            f.Selection.SelectLayer(first);

            // The four edit options are offered in this order.
            Assert.Equal("Single All Following Previous", string.Join(" ", vm.EditOptions));
            // The mode is stored on the shared array service, not only on the view model.
            Assert.Equal(ApplyChangesOption.Following, f.TileSetArrayService.ApplyChangesMode);
            Assert.Equal(ApplyChangesOption.Following, vm.ApplyChangesMode);
            Assert.True(changed > 0);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SectionRangeSlider_NarrowingDeletesAndWideningCopiesTheFirstTileSet(bool widen)
        {
            var slider = f.CreateTileSetArrayControlViewModel().TileSetArraySliderVM;
            var array = NewTileSetArray(f, 4);
            var firstSection = f.ArrayTomoLayerHelper.GetAllSections().First();
            if (widen)
            {
                // For widening, the first tile set is deleted so the array spans sections 1 to 3.
                // Clearing the selection before selecting the array again makes the slider read
                // the shortened range.
                f.LayerDeletionHelper.TryDeleteLayer(array.Layers[0]);
                f.Selection.SelectLayer(null);
                f.Selection.SelectLayer(array);
            }

            // Bounds are zero-based section indices: four sections give 0 to 3.
            Assert.Equal(widen ? 1 : 0, slider.FirstSection);
            Assert.Equal(3, slider.LastSection);

            // Narrowing raises the first bound from 0 to 1 and deletes section 0's tile set;
            // widening lowers it from 1 to 0 and copies a tile set into section 0.
            slider.IncrementCommand.Execute(widen ? IncrementerOption.DecreaseFirst : IncrementerOption.IncreaseFirst);

            // The slider updates in the background, so poll: 4 becomes 3 after narrowing, 3
            // becomes 4 after widening.
            WaitFor(() => array.Layers.Count == (widen ? 4 : 3));
            // Only after widening does the first section's parameters hold a record for the array.
            Assert.Equal(widen ? 1 : 0, f.ArrayTomoDataService.GetParameters(firstSection).Layers.Count(d => d.ParentLayerGuid == array.Guid));
            // After widening, the tile set at index 0 belongs to the first section.
            Assert.Equal(widen, f.ArrayTomoLayerHelper.FindSectionThatHasTileLayer((ITileLayer)array.Layers[0]) == firstSection);

            slider.Dispose();
        }

        [Fact]
        public void SectionRangeSlider_SelectingAnArrayBelowTheSelectedOne_ShowsItsRange()
        {
            var slider = f.CreateTileSetArrayControlViewModel().TileSetArraySliderVM;
            var upper = NewTileSetArray(f, 4);
            f.TileSetArrayCreationService.CreateTileSetArray();
            // Creating the second array selects it, which yields the lower array.
            var lower = (ILayerGroup)f.Selection.CurrentLayer;
            // Deleting index 0 twice removes the upper array's first two tile sets, leaving
            // sections 2 to 3.
            f.LayerDeletionHelper.TryDeleteLayer(upper.Layers[0]);
            f.LayerDeletionHelper.TryDeleteLayer(upper.Layers[0]);
            // Index 3 is deleted before index 2 so the second index is still valid; the lower
            // array keeps sections 0 to 1.
            f.LayerDeletionHelper.TryDeleteLayer(lower.Layers[3]);
            f.LayerDeletionHelper.TryDeleteLayer(lower.Layers[2]);

            f.Selection.SelectLayer(upper);
            Assert.Equal(new[] { 2, 3 }, new[] { slider.FirstSection, slider.LastSection });
            f.Selection.SelectLayer(lower);
            Assert.Equal(new[] { 0, 1 }, new[] { slider.FirstSection, slider.LastSection });
            slider.Dispose();

            // a disposed slider no longer follows the selection
            f.Selection.SelectLayer(upper);
            // The bounds still show the lower array's 0 to 1.
            Assert.Equal(new[] { 0, 1 }, new[] { slider.FirstSection, slider.LastSection });
        }

        [Fact]
        public void SectionRangeSlider_ABoundMovedWhileAnUpdateRuns_IsAppliedAfterIt()
        {
            var slider = f.CreateTileSetArrayControlViewModel().TileSetArraySliderVM;
            var array = NewTileSetArray(f, 4);
            // The flag makes the handler move the bound only once, since later removals raise
            // LayerRemoved again.
            var moved = false;
            // the user moves the first bound while the update of the last one deletes its tile set
            f.Layers.LayerRemoved += (s, e) =>
            {
                if (!moved)
                {
                    moved = true;
                    // Runs inside the removal caused by the first update, so the second move
                    // arrives while that update is still running.
                    slider.IncrementCommand.Execute(IncrementerOption.IncreaseFirst);
                }
            };

            // Lowering the last bound from 3 to 2 deletes section 3's tile set; the nested move of
            // the first bound from 0 to 1 then deletes section 0's, so 4 minus 2 leaves 2.
            slider.IncrementCommand.Execute(IncrementerOption.DecreaseLast);

            WaitFor(() => array.Layers.Count == 2);
            slider.Dispose();
        }

        [Theory]
        [InlineData(MessageDialog.Result.Yes, 3, 2)]
        [InlineData(MessageDialog.Result.No, 4, 3)]
        public void SectionRangeSlider_AsksBeforeDeletingAcquiredTileSets_NoRestoresTheRange(MessageDialog.Result reply, int tileSetsAfter, int lastAfter)
        {
            var slider = f.CreateTileSetArrayControlViewModel().TileSetArraySliderVM;
            var array = NewTileSetArray(f, 4);
            // Only the tile set of the last section is acquired, so lowering the last bound has to
            // ask first.
            f.AcquisitionRequests.RequestAcquisition(new[] { array.Layers[3].Guid });
            f.Dialogs.EnqueueReply(reply);

            slider.IncrementCommand.Execute(IncrementerOption.DecreaseLast);

            // The confirmation uses the Yes/No button preset.
            WaitFor(() => f.Dialogs.Dialogs.Any(d => d.Title == "Confirm Delete" && d.ButtonPreset == MessageDialog.ButtonPreset.YesNo));
            // Yes deletes: 3 tile sets, last bound 2, one progress dialog. No keeps 4 tile sets
            // and restores the last bound to 3, with a second progress dialog.
            WaitFor(() => array.Layers.Count == tileSetsAfter && slider.LastSection == lastAfter
                && f.Dialogs.Dialogs.Count(d => d.Kind == ShownDialogKind.ProgressDialog) == (reply == MessageDialog.Result.No ? 2 : 1));
            slider.Dispose();
        }

        #endregion

        #region Stitch during acquisition

        [Theory]
        [InlineData(MessageDialog.Result.Ok)]
        [InlineData(MessageDialog.Result.Cancel)]
        public void StitchDuringAcquisition_SettingAndTargetFolderAreKeptOnTheArray(MessageDialog.Result reply)
        {
            var settings = f.CreateTileSetArrayControlViewModel().ParallelStitchAllSettingsVM;
            var array = NewTileSetArray(f, 2);
            // Without a stored folder the target defaults to the fixture's temp folder.
            Assert.Equal(f.TempFolder, settings.TargetDirectory);
            var chosen = Path.Combine(f.TempFolder, "results");
            // The browse result is this path; the queued reply decides whether it is taken.
            f.Dialogs.DirectoryReply = chosen;
            f.Dialogs.EnqueueReply(reply);

            // Checking the box writes the flag into the selected array's parameters.
            settings.StitchDuringAcquisitionChecked = true;
            settings.SelectDirectoryCommand.Execute(null);
            // browsing again and cancelling keeps the folder
            f.Dialogs.EnqueueReply(MessageDialog.Result.Cancel);
            settings.SelectDirectoryCommand.Execute(null);

            // The chosen folder is kept only after Ok; Cancel leaves the default.
            var expected = reply == MessageDialog.Result.Ok ? chosen : f.TempFolder;
            var parameters = f.ArrayTomoDataService.GetParameters(array);
            Assert.True(parameters.StitchDuringAcquisition);
            Assert.Equal(expected, parameters.StitchedResultsDirectory);
            Assert.Equal(expected, settings.TargetDirectory);
            Assert.True(settings.StitchDuringRunAndStitchDuringAcquisitionSettingsEnabled);
        }

        [Fact]
        public void FinalizeStitchedResults_QueuesAnAdjustmentJobForTheArray()
        {
            // Without this engine the processing director would have nothing to run the adjustment
            // job.
            AddJobEngineAsThePluginDoes();
            var settings = f.CreateTileSetArrayControlViewModel().ParallelStitchAllSettingsVM;
            var array = NewTileSetArray(f, 2);
            // The results subfolder is named after the array; the missing-folder test shows the
            // job fails without it.
            Directory.CreateDirectory(Path.Combine(f.TempFolder, array.DisplayName));
            IJob queued = null;
            // Records the job as the director starts it.
            f.ProcessingJobDirector.JobStarted += (s, e) => queued = e.Job;

            settings.FinalizeStitchedResultsCommand.Execute(null);

            // WaitUntilIdle returns false on timeout, which fails the test.
            Assert.True(f.ProcessingJobDirector.WaitUntilIdle(TimeSpan.FromSeconds(10)));
            var job = Assert.IsType<StitchAllAdjustmentJob>(queued);
            // The job gets the parent results folder, not the array's subfolder.
            Assert.Equal(f.TempFolder, job.StitchAllResultsDirectory);
            Assert.Same(array, job.TileSetArrayGroup);
            Assert.Equal(JobState.Completed, job.JobState);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenResultsFolder_OpensTheArraysFolderOnlyWhenItExists(bool exists)
        {
            var process = new RecordingProcess();
            // Passing the recording process records the folder opening rather than launching
            // anything.
            var vm = f.CreateTileSetArrayControlViewModel(process);
            var array = NewTileSetArray(f, 2);
            var folder = Path.Combine(f.TempFolder, array.DisplayName);
            if (exists)
            {
                Directory.CreateDirectory(folder);
            }

            vm.ParallelStitchAllSettingsVM.OpenStitchedResultsDirectoryCommand.Execute(null);

            Assert.Equal(exists ? 1 : 0, process.Started);
            // The folder is opened by passing its path as the file name; when it is missing there
            // is no start and an unexpected-error dialog is shown.
            Assert.Equal(exists ? folder : null, process.StartInfo?.FileName);
            Assert.Equal(!exists, f.Dialogs.Dialogs.Any(d => d.Kind == ShownDialogKind.UnexpectedError));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void TriggerService_AcquiredTileSetIsStitchedOnlyWhenItsArrayStitchesDuringAcquisition(bool stitch, int stitchJobs)
        {
            var array = NewTileSetArray(f, 2);
            var parameters = f.ArrayTomoDataService.GetParameters(array);
            // Parameters are set directly on the array's record instead of through the settings
            // view model.
            parameters.StitchDuringAcquisition = stitch;
            parameters.StitchedResultsDirectory = f.TempFolder;
            var tileSet = array.Layers[1];

            // Acquiring a single tile set stitches it only when its array's flag is set.
            f.AcquisitionRequests.RequestAcquisition(new[] { tileSet.Guid });

            Assert.Equal(stitchJobs, f.Stitching.StitchJobs.Count);
            if (stitch)
            {
                Assert.Same(tileSet, f.Stitching.StitchJobs[0].TileLayer);
                // Output path: results folder, then the array's name, then the tile set's name
                // plus " (stitched).tif".
                Assert.Equal(Path.Combine(f.TempFolder, array.DisplayName, tileSet.DisplayName + " (stitched).tif"),
                    f.Stitching.StitchJobs[0].OutputFileName);
            }
        }

        [Fact]
        public void StitchDuringAcquisition_AcquiredArrayIsStitchedThenCanBeFinalizedAndItsResultsFolderOpens()
        {
            var process = new RecordingProcess();
            var vm = f.CreateTileSetArrayControlViewModel(process);
            var settings = vm.ParallelStitchAllSettingsVM;
            var array = NewTileSetArray(f, 2);
            // Checking the box stores the flag with the default temp folder as the results folder.
            settings.StitchDuringAcquisitionChecked = true;

            f.AcquisitionRequests.RequestAcquisition(array.Layers.Select(l => l.Guid));

            Assert.True(f.ProcessingJobDirector.WaitUntilIdle(TimeSpan.FromSeconds(10)));
            var folder = Path.Combine(f.TempFolder, array.DisplayName);
            // The pattern matches one stitched tif per tile set, two here.
            Assert.Equal(2, Directory.GetFiles(folder, "* (stitched).tif").Length);
            Assert.True(settings.StitchedResultsAvailable);
            Assert.True(settings.FinalizeStitchedResultsEnabled);
            settings.OpenStitchedResultsDirectoryCommand.Execute(null);
            Assert.Equal(folder, process.StartInfo?.FileName);
        }

        #endregion

        #region StitchAllAdjustmentJobEngine

        /// <summary>
        /// The three tifs are 30x20, 50x10 and 40x45; the largest width is 50 and the largest
        /// height is 45, so each must end up 50x45.
        /// </summary>
        [Fact]
        public void AdjustmentJobEngine_PadsEveryTifToTheLargestWidthAndHeight()
        {
            AddJobEngineAsThePluginDoes();
            var group = f.Layers.CreateLayerGroup("Array 001");
            var folder = Path.Combine(f.TempFolder, group.DisplayName);
            Directory.CreateDirectory(folder);
            MakeTif(Path.Combine(folder, "a.tif"), 30, 20);
            MakeTif(Path.Combine(folder, "b.tif"), 50, 10);
            MakeTif(Path.Combine(folder, "c.tif"), 40, 45);
            // A non-tif file in the same folder must be left untouched.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an image");

            // The job takes the parent folder and the group; the images are read from the
            // subfolder named after the group.
            f.ProcessingJobDirector.QueueJob(new StitchAllAdjustmentJob(f.TempFolder, group));

            Assert.True(f.ProcessingJobDirector.WaitUntilIdle(TimeSpan.FromSeconds(10)));
            Assert.Equal(JobState.Completed, f.ProcessingJobDirector.FinishedJobs.Single().JobState);
            foreach (var name in new[] { "a.tif", "b.tif", "c.tif" })
            {
                // Disposing the image releases the file before Dispose deletes the folder.
                using (var image = Image.FromFile(Path.Combine(folder, name)))
                {
                    Assert.Equal(new Size(50, 45), image.Size);
                }
            }

            Assert.Equal("not an image", File.ReadAllText(Path.Combine(folder, "notes.txt")));
        }

        [Fact]
        public void AdjustmentJobEngine_MissingResultsFolder_ReportsAnError()
        {
            AddJobEngineAsThePluginDoes();
            Exception error = null;
            // The director reports job failures through this event instead of throwing into the
            // test.
            f.ProcessingJobDirector.Error += (s, e) => error = e.Exception;

            // No folder named after this group exists under the temp folder.
            f.ProcessingJobDirector.QueueJob(new StitchAllAdjustmentJob(f.TempFolder, f.Layers.CreateLayerGroup("Missing")));

            Assert.True(f.ProcessingJobDirector.WaitUntilIdle(TimeSpan.FromSeconds(10)));
            Assert.IsType<InvalidOperationException>(error);
        }

        #endregion

        #region Stitch All

        [Fact]
        public void StitchAll_RefusedLicenceKeepsItHiddenWhenAnArrayIsSelected()
        {
            var vm = NewStitchAllViewModel();
            var changed = new List<string>();
            // Records every property name raised, so the visibility change can be checked.
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var array = NewTileSetArray(f, 2);
            f.AcquisitionRequests.RequestAcquisition(array.Layers.Select(l => l.Guid));

            // The array is seen as selected and visibility is re-evaluated, yet the fixture's
            // licence refuses the extra option that Stitch All asks for, so it stays hidden.
            Assert.True(f.TileSetArraySelectionService.IsTileSetArrayCurrentlySelected);
            Assert.Contains(nameof(vm.StitchAllVisible), changed);
            Assert.False(vm.StitchAllVisible);
            Assert.Contains(LicenseOptionName.MapsPlus, f.License.RequestedOptions);
        }

        [Fact]
        public void StitchAll_RunQueuesStitchJobsForTheAcquiredTileSets()
        {
            var vm = NewStitchAllViewModel();
            var array = NewTileSetArray(f, 3);
            // Only the first and third tile sets are acquired.
            f.AcquisitionRequests.RequestAcquisition(new[] { array.Layers[0].Guid, array.Layers[2].Guid });
            Assert.True(vm.StitchAllCommand.CanExecute(null));

            var settings = OpenStitchAllSettings(vm);
            settings.RunCommand.Execute(null);

            // The results folder is the target folder plus the array name and " - Stitched"; Run
            // creates it.
            var folder = Path.Combine(f.TempFolder, array.DisplayName + " - Stitched");
            Assert.True(Directory.Exists(folder));
            // Stitch jobs are queued only for acquired tile sets, in layer order.
            Assert.Equal(new[] { array.Layers[0], array.Layers[2] }, f.Stitching.StitchJobs.Select(j => (ILayer)j.TileLayer));
            Assert.All(f.Stitching.StitchJobs, j => Assert.Equal(folder, Path.GetDirectoryName(j.OutputFileName)));
        }

        [Theory]
        [InlineData(false, 10.0, "At least one tile set must be acquired")]
        [InlineData(true, -5.0, "Vertical or horizontal overlap must be greater than 0%")]
        public void StitchAll_IsDisabledWithoutAcquiredTileSetsOrWithNegativeOverlap(bool acquire, double overlap, string toolTip)
        {
            var vm = NewStitchAllViewModel();
            var array = NewTileSetArray(f, 2);
            ((Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer.TileLayer)array.Layers[1]).HorizontalOverlap = overlap;
            if (acquire)
            {
                f.AcquisitionRequests.RequestAcquisition(array.Layers.Select(l => l.Guid));
            }

            Assert.False(vm.StitchAllCommand.CanExecute(null));
            // In the first case nothing is acquired, so the acquisition message is shown although
            // the overlap is valid.
            Assert.Equal(toolTip, vm.ToolTip);
        }

        [Theory]
        [InlineData(MessageDialog.Result.Ok)]
        [InlineData(MessageDialog.Result.Cancel)]
        public void StitchAllSettings_BrowseTakesTheFolderOnlyAfterOk(MessageDialog.Result reply)
        {
            NewTileSetArray(f, 2);
            var settings = OpenStitchAllSettings(NewStitchAllViewModel());
            var chosen = Path.Combine(f.TempFolder, "chosen");
            f.Dialogs.DirectoryReply = chosen;
            f.Dialogs.EnqueueReply(reply);

            settings.SelectDirectoryCommand.Execute(null);

            // The chosen folder is taken only after Ok; otherwise the default temp folder stays.
            Assert.Equal(reply == MessageDialog.Result.Ok ? chosen : f.TempFolder, settings.TargetDirectory);
        }

        [Fact]
        public void StitchAllSettings_CancelClosesWithoutStitching()
        {
            var array = NewTileSetArray(f, 2);
            var settings = OpenStitchAllSettings(NewStitchAllViewModel());
            var closed = 0;
            // Counts Closing events; exactly one is expected.
            settings.Closing += (s, e) => closed++;

            settings.CancelCommand.Execute(null);

            Assert.Equal(1, closed);
            Assert.Empty(f.Stitching.StitchJobs);
            // Cancel must not create the stitched results folder either.
            Assert.False(Directory.Exists(Path.Combine(f.TempFolder, array.DisplayName + " - Stitched")));
        }

        #endregion

        #region Helpers

        /// <summary>Sections (see WorkflowTests.CreateSections) and a tile set array over them, selected.</summary>
        internal static ILayerGroup NewTileSetArray(PluginFixture fixture, int sections)
        {
            // CreateTileSetArray selects the new array group, so the current layer is returned as
            // it.
            WorkflowTests.CreateSections(fixture, sections);
            fixture.TileSetArrayCreationService.CreateTileSetArray();
            return (ILayerGroup)fixture.Selection.CurrentLayer;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms for at most 10 seconds.
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }

            // The condition is evaluated once more, so a timeout fails here instead of returning
            // quietly.
            Assert.True(condition());
        }

        private IJob[] JobsOf(ILayerGroup array)
        {
            // A job belongs to the array when its tile layer guid matches one of the array's tile
            // sets.
            return f.AcquisitionJobDirector.QueuedJobs.OfType<AcquisitionJob>()
                .Where(j => array.Layers.Any(l => l.Guid == j.TileLayerGuid)).ToArray();
        }

        /// <summary>As ArrayTomoPlugin.InitializeOnlineComponents adds it.</summary>
        private void AddJobEngineAsThePluginDoes()
        {
            // The engine gets the OpenCV wrapper plus the fixture's directory, path and logging
            // services.
            f.JobEngines.AddJobEngine(new StitchAllAdjustmentJobEngine(new Maps.Common.OpenCV.OpenCV(), f.DirectoryWrap, f.PathWrap, f.LoggingService));
        }

        /// <summary>As ArrayTomoPlugin.InitializeOfflineComponents builds it for the layer-tree menu.</summary>
        private StitchAllViewModel NewStitchAllViewModel()
        {
            return new StitchAllViewModel(f.Dialogs, f.License, f.Selection, f.Stitching, f.Application, f.TileSetArraySelectionService, f.LoggingService);
        }

        private StitchAllSettingsDialogViewModel OpenStitchAllSettings(StitchAllViewModel vm)
        {
            vm.StitchAllCommand.Execute(null);
            // Last picks the most recent custom content dialog, the one the command just showed.
            var shown = f.Dialogs.Dialogs.Last(d => d.Kind == ShownDialogKind.CustomContentDialog);
            var settings = Assert.IsType<StitchAllSettingsDialogViewModel>(shown.Content);
            // The dialog's target folder defaults to the fixture's temp folder.
            Assert.Equal(f.TempFolder, settings.TargetDirectory);
            return settings;
        }

        private static void MakeTif(string file, int width, int height)
        {
            // Only the size matters, so a blank 24-bit bitmap is saved as TIFF.
            using (var image = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                image.Save(file, ImageFormat.Tiff);
            }
        }

        /// <summary>Stands in for the shell (a real ProcessWrap would open a file manager): records the start.</summary>
        private sealed class RecordingProcess : IProcess
        {
            /// <summary>
            /// Set by the code under test before Start; tests read its file name.
            /// </summary>
            public ProcessStartInfoWrap StartInfo { get; set; }

            /// <summary>
            /// Counts Start calls, so a test can check that the folder was opened once or not at
            /// all.
            /// </summary>
            public int Started { get; private set; }

            public bool Start()
            {
                Started++;
                // Returns true so the caller sees the start as successful.
                return true;
            }
        }

        #endregion
    }
}
