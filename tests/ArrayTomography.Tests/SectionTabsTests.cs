/*
 * Tests the section tab, the section group tab, the section hopper and the area-selection menu
 * against one PluginFixture per test instance. Each test builds its view model first and then
 * creates sections or tile set arrays. It drives the view model mainly through the fixture's
 * selection and viewer, and then reads the view model's properties and commands. Sections, tile
 * set arrays and acquisition come from the static helpers in WorkflowTests and
 * TabsAndStitchingTests. Dispose deletes the fixture's temporary folder after each test.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.UI;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels;
using Xunit;
using static ArrayTomography.Tests.TabsAndStitchingTests;
using static ArrayTomography.Tests.WorkflowTests;

namespace ArrayTomography.Tests
{
    /// <summary>
    /// The section tab, the section group tab, the section hopper and the area-selection menu, with their view
    /// models built as ArrayTomoPlugin.InitializeOnlineComponents builds them.
    /// </summary>
    public class SectionTabsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own fixture and
        /// Dispose cleans up only that fixture's folder.
        /// </summary>
        private readonly PluginFixture f = new PluginFixture();

        public void Dispose()
        {
            // A test may never create the folder, so deletion is skipped when it does not exist.
            if (Directory.Exists(f.TempFolder))
            {
                Directory.Delete(f.TempFolder, true);
            }
        }

        [Fact]
        public void SectionTab_ShowsTheSelectedSectionAndTurnsIt()
        {
            // The view model exists before the sections and learns of them only through the later
            // selection.
            var vm = NewSectionControlViewModel();
            var hopper = vm.SectionHopperViewModel;
            var sections = CreateSections(f, 3);

            f.Selection.SelectLayer(sections[1]);
            Assert.True(vm.IsArrayTomoSection);
            // Section indices are 1-based, so the second section reports 2.
            Assert.Equal(2, vm.SectionIndex);

            // As the tab's rotation text box does: the typed text through Angle's converter.
            var text = TypeDescriptor.GetConverter(typeof(Angle));
            // Turning goes both ways: a value typed into the view model reaches the section, and a
            // later change on the section shows in the view model.
            vm.SectionRotation = (Angle)text.ConvertFromInvariantString("30");
            Assert.Equal(30.0, sections[1].Rotation.Degrees, 6);

            sections[1].Rotation = Angle.FromDegrees(45);
            Assert.Equal("45", text.ConvertToInvariantString(vm.SectionRotation));

            f.Selection.SelectLayer(f.ArrayTomoLayerHelper.CurrentSectionGroup);
            Assert.False(vm.IsArrayTomoSection);
            // The hopper view model is kept across selection changes and is not rebuilt.
            Assert.Same(hopper, vm.SectionHopperViewModel);

            // with another annotation selected, the section's own turns stay on the section
            var note = f.Layers.CreateAnnotationLayer("Note", null, new Position(5e-3, 0.0), Angle.Empty,
                Length.FromMicrometers(10), Length.FromMicrometers(10), null, false, false, false, false);
            f.Selection.SelectLayer(note);
            sections[1].Rotation = Angle.FromDegrees(60);
            // Turning the section after another annotation is selected must not carry over to that
            // annotation.
            Assert.Equal(0.0, note.Rotation.Degrees, 6);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SectionTab_SectionIsLockedOnceItsTileSetHasImages(bool acquired)
        {
            var vm = NewSectionControlViewModel();
            var array = NewTileSetArray(f, 2);
            if (acquired)
            {
                // Requesting acquisition of the first tile set is what locks the section it
                // belongs to; without it the section stays unlocked.
                f.AcquisitionRequests.RequestAcquisition(new[] { array.Layers[0].Guid });
            }

            // The test expects the first section to carry the array's first tile set.
            f.Selection.SelectLayer(f.ArrayTomoLayerHelper.GetAllSections().First());

            Assert.Equal(acquired, vm.SectionLocked);
        }

        [Fact]
        public void SectionGroupTab_CountsTheSectionsLeft()
        {
            var vm = NewSectionGroupViewModel();
            var sections = CreateSections(f, 3);

            f.Selection.SelectLayer(f.ArrayTomoLayerHelper.CurrentSectionGroup);
            Assert.Equal(3, vm.AvailableSections);

            // The count follows the deletion without the group being selected again.
            f.Layers.DeleteLayer(sections[2]);
            Assert.Equal(2, vm.AvailableSections);
        }

        [Fact]
        public void SectionHopper_StepsThroughTheSectionsAndBringsThemIntoView()
        {
            var hopper = NewSectionGroupViewModel().SectionHopperViewModel;
            var sections = CreateSections(f, 3);
            f.Selection.SelectLayer(f.ArrayTomoLayerHelper.CurrentSectionGroup);
            // Selecting the group starts the hopper at its first section, so there is no previous
            // section to step to.
            Assert.Equal(sections[0].DisplayName, hopper.CurrentSectionName);
            Assert.False(hopper.SelectPreviousSectionCommand.CanExecute(null));

            hopper.SelectNextSectionCommand.Execute(null);
            Assert.Equal(sections[1].DisplayName, hopper.CurrentSectionName);
            // The hop also sets the viewer's field of view, checked here in micrometres.
            Assert.Equal(1000.0, f.Viewer.ActualFieldOfView.X.Meters * 1e6, 3);

            hopper.SelectNextSectionCommand.Execute(null);
            // At the last section the next command is disabled.
            Assert.False(hopper.SelectNextSectionCommand.CanExecute(null));
            hopper.SelectPreviousSectionCommand.Execute(null);
            Assert.Equal(sections[1].DisplayName, hopper.CurrentSectionName);

            hopper.BringSectionToViewCommand.Execute(null);
            Assert.Same(sections[1], f.Viewer.LastCenteredLayer);

            // moved to with animation, the view turns to the section too
            sections[2].Rotation = Angle.FromDegrees(30);
            // An animated move also turns the viewer to the target section's rotation, 30 degrees
            // here.
            f.ArrayTomoLayerHelper.MoveViewToSection(sections[1], sections[2], true);
            Assert.Equal(30.0, f.Viewer.ViewerRotation.Degrees, 6);
            Assert.Equal(2000.0, f.Viewer.ActualFieldOfView.X.Meters * 1e6, 3);
        }

        [Fact]
        public void SectionHopper_TracksTheFirstSelectedSection_ThoughNotTheFirstOfItsGroup()
        {
            var hopper = NewSectionGroupViewModel().SectionHopperViewModel;
            var sections = CreateSections(f, 3);

            f.Selection.SelectLayer(sections[1]);

            // Selecting the middle section starts the hopper there, not at the group's first
            // section.
            Assert.Equal(sections[1].DisplayName, hopper.CurrentSectionName);
        }

        [Fact]
        public void SectionHopper_FollowsTheSelectedTileSetToItsSection()
        {
            var hopper = f.CreateTileSetArrayControlViewModel().SectionHopperViewModel;
            var array = NewTileSetArray(f, 3);

            f.Selection.SelectLayer(array.Layers[2]);

            // Selecting the third tile set makes the hopper show the section that owns it, here
            // the last one.
            Assert.Equal(f.ArrayTomoLayerHelper.GetAllSections().Last().DisplayName, hopper.CurrentSectionName);
        }

        [Fact]
        public void AreaMenu_AreaInsideASection_MakesATileSetArrayThere()
        {
            var vm = NewMouseDragContextMenuViewModel();
            var sections = CreateSections(f, 3);

            // A 100 by 80 µm area at x = 10 µm lies inside the first section, so the menu reports
            // the selection as inside a section.
            f.Viewer.MakeAreaSelection(new ViewerDragData(10e-6, 0.0, Length.FromMicrometers(100), Length.FromMicrometers(80), Angle.Empty));
            Assert.True(vm.SelectionInSection);
            vm.NewArrayTileSetCommand.Execute(null);

            var array = Assert.IsAssignableFrom<ILayerGroup>(f.Selection.CurrentLayer);
            Assert.Equal(ArrayTomoLayerType.TilesetArrayGroup, f.ArrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(array));
            // One tile set is made for each of the three sections, and the first one keeps the
            // dragged area's 10 µm origin.
            Assert.Equal(3, array.Layers.Count);
            var first = (ITileLayer)array.Layers[0];
            Assert.Same(sections[0], f.ArrayTomoLayerHelper.FindSectionThatHasTileLayer(first));
            Assert.Equal(10.0, first.Origin.X.Value.Meters * 1e6, 3);
        }

        [Fact]
        public void AreaMenu_AreaOutsideEverySection_SaysNoSectionFound()
        {
            var vm = NewMouseDragContextMenuViewModel();
            CreateSections(f, 2);

            // An area at x = 500 µm touches neither section, so the command shows a message
            // instead of creating an array.
            f.Viewer.MakeAreaSelection(new ViewerDragData(500e-6, 0.0, Length.FromMicrometers(100), Length.FromMicrometers(80), Angle.Empty));
            Assert.False(vm.SelectionInSection);
            vm.NewArrayTileSetCommand.Execute(null);

            Assert.Contains(f.Dialogs.Dialogs, d => d.Kind == ShownDialogKind.Message && d.Title == "No Section Found");
            // The sample array group still holds a single layer, so no tile set array was added.
            Assert.Single(f.ArrayTomoLayerHelper.CurrentSampleArrayGroup.Layers);
        }

        #region Helpers (argument lists as in ArrayTomoPlugin.InitializeOnlineComponents)

        private SectionControlViewModel NewSectionControlViewModel()
        {
            return new SectionControlViewModel(f.Selection, f.ArrayTomoLayerHelper, f.ArrayTomoDataService, f.WorkflowService, f.Dialogs,
                f.Layers, f.LoggingService, f.ArrayTomoLayerTypeIdentifierService);
        }

        private SectionGroupViewModel NewSectionGroupViewModel()
        {
            return new SectionGroupViewModel(f.ArrayTomoLayerHelper, f.Selection, f.Layers, f.Dialogs, f.LoggingService,
                f.ArrayTomoLayerTypeIdentifierService);
        }

        private MouseDragContextMenuViewModel NewMouseDragContextMenuViewModel()
        {
            return new MouseDragContextMenuViewModel(f.Dialogs, f.Application, f.Viewer, f.TileLayerManager, f.TileSetArrayCreationService,
                f.Microscope, f.LoggingService);
        }

        #endregion
    }
}
