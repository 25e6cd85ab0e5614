/*
 * Checks the position refinement helpers against a fixture whose viewer draws synthetic images.
 * For each pixel of a requested field of view, RenderSections shows the seeded grey texture of
 * whichever true section covers it, so matching two sections' images gives real offsets. A
 * section's annotation layer is placed where the test says, which can differ from its true centre
 * in trueSections; its preview is a tile layer at the section's origin. Data comes from the
 * factory either fully refined with a known cutout offset or unrefined, and it must be initialized
 * before AlignTo. Dispose removes cached images and the test folders, and it removes the shared
 * RefinementResults folder only when that folder is empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Maps.Plugins.DataTypes;
using Maps.Plugins.DataTypes.Layers;
using Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement;
using Xunit;

namespace ArrayTomography.Tests
{
    /// <summary>
    /// Position refinement: the helpers SectionRefinementStep uses, built as ArrayTomoPlugin.CreateArrayTomoWorkflow
    /// builds them (SectionRefinementFactory and its parts) on the shared fixture. The step, its view model and
    /// RefinementResultImages hold WPF fields and cannot load under Mono: they are checked by compiling.
    /// Sections are 40 x 30 um, images 1 um per pixel; the viewer renders each section's texture (the same for all
    /// sections, as serial sections look alike) where the section really lies.
    /// </summary>
    public class RefinementTests : IDisposable
    {
        /// <summary>
        /// One micrometer per pixel, the pixel size handed to the factory and the image generator.
        /// </summary>
        private static readonly Length Um = Length.FromMicrometers(1);
        /// <summary>
        /// A 16 x 12 um cutout at 1 um a pixel gives 16 x 12 pixels, which is also the result
        /// thumbnail size checked below.
        /// </summary>
        private static readonly Size CutoutResolution = new Size(16, 12);

        private readonly PluginFixture fixture = new PluginFixture();
        /// <summary>
        /// Every data object made through Track, so that Dispose can clean the cached images of
        /// each.
        /// </summary>
        private readonly List<ISectionRefinementData> madeData = new List<ISectionRefinementData>();
        /// <summary>
        /// A new Guid per test instance keeps the written textures of different tests apart.
        /// </summary>
        private readonly string imageFolder = Path.Combine(Path.GetTempPath(), "at-refinement-" + Guid.NewGuid().ToString("N"));

        // The true centres of the sections (um) and the texture seed of each: what the viewer renders.
        private readonly List<Tuple<double, double, int>> trueSections = new List<Tuple<double, double, int>>();

        private SectionRefinementFactory factory;
        private RefinementAnnotationHandlerFactory annotationHandlerFactory;
        private RefinementImageGenerator imageGenerator;

        public RefinementTests()
        {
            // Creates the workflow first, because the annotation handler factory below takes
            // fixture.Workflow.
            fixture.CreateWorkflow();

            // As ArrayTomoPlugin.CreateArrayTomoWorkflow.
            var cutoutRegionCalculatorFactory = new RefinementCutoutRegionCalculatorFactory();
            var refinementImageMatcher = new RefinementImageMatcher(fixture.ImageProcessing);
            imageGenerator = new RefinementImageGenerator(fixture.FileWrap, fixture.Dispatcher, fixture.Viewer, fixture.Microscope);
            annotationHandlerFactory = new RefinementAnnotationHandlerFactory(fixture.Workflow, fixture.Selection, fixture.RefinementPositioningService,
                fixture.Layers, fixture.AnnotationManager, fixture.ArrayTomoLayerCreationService);
            factory = new SectionRefinementFactory(
                annotationHandlerFactory,
                refinementImageMatcher,
                cutoutRegionCalculatorFactory,
                imageGenerator,
                fixture.FileWrap,
                fixture.PathWrap,
                fixture.DirectoryWrap);

            // Every image the generator grabs is drawn from trueSections at call time, so sections
            // added after construction are seen too.
            fixture.Viewer.ImageProvider = RenderSections;
        }

        public void Dispose()
        {
            // Cached images are cleaned before their folders are deleted.
            madeData.ForEach(x => x.CleanCachedImages());
            foreach (var folder in new[] { imageFolder, fixture.TempFolder })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }

            // RefinementResults is shared by every section's file handler. It is deleted only when
            // empty, so folders still in use are left alone.
            var resultsFolder = Path.Combine(Path.GetTempPath(), "RefinementResults");
            if (Directory.Exists(resultsFolder) && !Directory.EnumerateFileSystemEntries(resultsFolder).Any())
            {
                Directory.Delete(resultsFolder);
            }
        }

        #region The helpers' jobs

        [Fact]
        public void FullyRefinedSection_GetsItsCutoutRegion_ResultAnnotations_AndResultImages()
        {
            // the first section as the step makes it from the template: turned by 90 degrees, cutout 6 um right and 4 um up
            var section = AddSection(50, 20, layerRotationDegrees: 90);
            var preview = AddPreview(section);

            // A 90-degree turn maps the (6, 4) offset to (-4, 6), so the cutout centre is (50 - 4,
            // 20 + 6) = (46, 26).
            var data = Track(factory.CreateFullyRefined(section, preview, CutoutResolution, Um, Offset(6, 4), Micrometers(16), Micrometers(12)));
            // Data must be initialized before its state and placements are used, as AlignTo's
            // refusal before Initialize shows below.
            data.Initialize(false);

            Assert.Equal(RefinementState.Refined, data.State);
            Assert.Equal(section.Guid, data.SectionLayerId);
            AssertPlacement(data.FinalSectionPlacement, 50, 20, 90);
            AssertPlacement(data.FinalCutoutPlacement, 46, 26, 90);   // the offset turned with the section
            Assert.True(preview.Visible);
            Assert.Equal(new Size(16, 12), data.ResultThumbnail.Size);
            Assert.True(File.Exists(data.GetFinalLargeImageFile()));
            Assert.True(File.Exists(data.GetFinalSmallImageFile()));
            var results = ResultAnnotations();
            // Both result annotations are named after the section, Full before Cutout, in the
            // refined colour.
            Assert.Equal(new[] { section.DisplayName + " Full", section.DisplayName + " Cutout" }, results.Select(x => x.DisplayName));
            Assert.All(results, x => Assert.Equal(RefinementAnnotationHandler.RefinedColor, x.Color));
        }

        [Fact]
        public async Task ImageMatcher_TurnsTheHostsMatchOfTwoImageFiles_IntoAnOffset()
        {
            // the pattern shows the search image's middle moved 3 pixels right and 3 pixels up (image y down), 2 um a pixel:
            // it lines up with the search image moved 6 um left and 6 um down
            var search = WriteTexture("search.png", 48, 48, seed: 1, left: 0, top: 0);
            var pattern = WriteTexture("pattern.png", 24, 24, seed: 1, left: 15, top: 9);
            // A 48 x 48 um region at 2 um a pixel gives the 24 x 24 pixel grid of the pattern.
            var region = new RectanglePosition(Micrometers(100), Micrometers(50), Micrometers(48), Micrometers(48), Angle.Empty);

            var result = await new RefinementImageMatcher(fixture.ImageProcessing)
                .MatchImagesAndFindOffset(pattern, search, new Size(24, 24), region, Micrometers(2));

            Assert.False(result.MatchFailed);
            // 3 pixels at 2 um each is 6 um on each axis, negative as the comment above describes,
            // with no turn.
            Assert.Equal(-6, result.CalculatedOffset.OffsetX.Micrometers, 6);
            Assert.Equal(-6, result.CalculatedOffset.OffsetY.Micrometers, 6);
            Assert.Equal(0, result.CalculatedOffset.OffsetR.Degrees, 6);
        }

        [Fact]
        public async Task ImageMatcher_TurnsAFailedMatch_IntoNoOffset()
        {
            var search = WriteTexture("search.png", 48, 48, seed: 1, left: 0, top: 0);
            // A different seed makes an unrelated texture, so the match fails and the offset stays
            // zero.
            var pattern = WriteTexture("pattern.png", 24, 24, seed: 2, left: 12, top: 12);
            var region = new RectanglePosition(Micrometers(100), Micrometers(50), Micrometers(48), Micrometers(48), Angle.Empty);

            var result = await new RefinementImageMatcher(fixture.ImageProcessing)
                .MatchImagesAndFindOffset(pattern, search, new Size(24, 24), region, Micrometers(2));

            Assert.True(result.MatchFailed);
            Assert.Equal(0, result.CalculatedOffset.OffsetX.Meters);
            Assert.Equal(0, result.CalculatedOffset.OffsetY.Meters);
        }

        [Fact]
        public void AnnotationHandler_CreatesShowsAndDestroys_ASectionsResultAnnotations()
        {
            var section = AddSection(0, 0);
            var handler = annotationHandlerFactory.Create(section);

            // New result annotations start hidden and with no permissions, so the user cannot edit
            // them.
            handler.CreateFullSectionResult(new RectanglePosition(Micrometers(1), Micrometers(2), Micrometers(40), Micrometers(30), Angle.Empty));
            handler.CreateCutoutResult(new RectanglePosition(Micrometers(3), Micrometers(4), Micrometers(16), Micrometers(12), Angle.Empty));
            var first = ResultAnnotations();
            Assert.Equal(2, first.Count);
            Assert.All(first, x => Assert.False(x.Visible));
            Assert.All(first, x => Assert.Equal(LayerPermission.None, x.Permissions));

            // With FailedOnCutout the full-section result keeps the refined colour and the cutout
            // result takes the unrefined one.
            handler.UpdateState(RefinementState.FailedOnCutout);
            handler.ShowFullSectionResult();
            handler.ShowCutoutResult();
            Assert.All(first, x => Assert.True(x.Visible));
            Assert.Equal(RefinementAnnotationHandler.RefinedColor, first[0].Color);
            Assert.Equal(RefinementAnnotationHandler.UnRefinedColor, first[1].Color);
            handler.HideCutoutResult();
            Assert.False(first[1].Visible);

            // a new result replaces the old one
            handler.CreateCutoutResult(new RectanglePosition(Micrometers(5), Micrometers(4), Micrometers(16), Micrometers(12), Angle.Empty));
            // The old cutout layer is removed from the layers, so the handler still holds exactly
            // two results.
            Assert.Null(fixture.Layers.FindLayer(first[1].Guid));
            Assert.Equal(2, ResultAnnotations().Count);

            // Destroy removes both result annotations from the preview group.
            handler.Destroy();
            Assert.Empty(ResultAnnotations());
        }

        [Fact]
        public void ImageFileHandler_WritesAndFindsASectionsResultFiles_InATemporaryFolder()
        {
            // A unique section name gives this test its own subfolder under the shared
            // RefinementResults folder.
            var sectionName = "S" + Guid.NewGuid().ToString("N");
            var handler = new RefinementImageFileHandler(sectionName, fixture.PathWrap, fixture.DirectoryWrap);
            var folder = Path.Combine(Path.GetTempPath(), "RefinementResults", sectionName);
            try
            {
                var files = new[]
                {
                    handler.GetUnrefinedSectionImageFile(), handler.GetOriginalCutoutImageFile(),
                    handler.GetRefinedSectionImageFile(), handler.GetRefinedCutoutImageFile(),
                };
                // Asking for the file names is enough to create the section's folder.
                Assert.True(Directory.Exists(folder));
                Assert.Equal(4, files.Distinct().Count());
                Assert.All(files, x => Assert.Equal(folder, Path.GetDirectoryName(x)));
                Assert.All(files, x => Assert.EndsWith("_" + sectionName + ".tif", x));

                // the generator writes a region of the view into a file (1 pixel a pixel size), again over an old one
                var region = new RectanglePosition(Micrometers(0), Micrometers(0), Micrometers(900), Micrometers(300), Angle.Empty);
                // At 1 um a pixel the 900 x 300 um region gives 900 x 300 pixels. The thumbnail
                // scales by the smaller of 300/900 and 200/300, a third, giving 300 x 100.
                imageGenerator.GenerateRefinementImage(region, Um, files[2]);
                imageGenerator.GenerateRefinementImage(region, Um, files[2]);
                using (var image = new Bitmap(files[2]))
                {
                    Assert.Equal(new Size(900, 300), image.Size);
                }

                // the thumbnail fits 300 x 200, keeping the aspect
                Assert.Equal(new Size(300, 100), imageGenerator.GenerateThumbnail(files[2]).Size);

                handler.DeleteFiles();
                // Deleting the files removes the whole folder, so the written image no longer
                // exists and making a thumbnail of it throws.
                Assert.False(Directory.Exists(folder));
                Assert.Throws<FileNotFoundException>(() => imageGenerator.GenerateThumbnail(files[2]));
            }
            finally
            {
                handler.DeleteFiles();
            }
        }

        #endregion

        #region The rules they rest on

        [Fact]
        public async Task AlignTo_MatchesASectionToTheRefinedOne_AndApplyingMovesTheSectionThere()
        {
            // the second section lies at (100, 0) but was placed 3 um right and 2 um up of it
            var (data, section) = await AlignedSecondSection(seed: 7, placedX: 103, placedY: 2);

            // Matching against the first section's texture finds the true centre (100, 0). The
            // cutout follows at the template's (6, 4) offset, at (106, 4).
            Assert.Equal(RefinementState.Refined, data.State);
            AssertPlacement(data.FinalSectionPlacement, 100, 0, 0);
            AssertPlacement(data.FinalCutoutPlacement, 106, 4, 0);
            Assert.NotNull(data.ResultThumbnail);

            // Applying moves the section's layer origin from its placed (103, 2) to the refined
            // (100, 0).
            data.ApplyRefinement();
            Assert.Equal(100, section.Origin.X.Value.Micrometers, 3);
            Assert.Equal(0, section.Origin.Y.Value.Micrometers, 3);
        }

        [Fact]
        public async Task AlignTo_WhenTheSectionsDoNotMatch_KeepsThePlacementAsFailed_AndCannotBeApplied()
        {
            var (data, section) = await AlignedSecondSection(seed: 99, placedX: 100, placedY: 0);   // another texture

            // Seed 99 does not match seed 7, so the full-section match fails. The placement stays
            // where the section was placed, with the cutout at the (6, 4) offset.
            Assert.Equal(RefinementState.FailedOnFull, data.State);
            AssertPlacement(data.FinalSectionPlacement, 100, 0, 0);
            AssertPlacement(data.FinalCutoutPlacement, 106, 4, 0);
            data.ShowCutoutResult();
            Assert.All(ResultAnnotations().Where(x => x.DisplayName.StartsWith(section.DisplayName)),
                x => Assert.Equal(RefinementAnnotationHandler.UnRefinedColor, x.Color));
            // A failed result cannot be applied.
            Assert.Throws<InvalidOperationException>(() => data.ApplyRefinement());
        }

        [Fact]
        public void AdjustPlacement_DraggingTheCutoutMovesTheSection_SaveKeepsIt_CancelDropsIt()
        {
            var (data, section) = FullyRefinedFirstSection();
            var selected = 0;
            data.Selected += (o, e) => selected++;

            // Adjusting selects the section's cutout annotation and raises Selected once. A second
            // call while adjusting throws.
            data.AdjustPlacement();
            Assert.Equal(RefinementState.ManuallyAdjusting, data.State);
            Assert.Throws<InvalidOperationException>(() => data.AdjustPlacement());
            var cutout = (AnnotationLayer)fixture.Selection.CurrentLayer;
            Assert.Equal(section.DisplayName + " Cutout", cutout.DisplayName);
            Assert.Equal(1, selected);
            Assert.Equal(RefinementAnnotationHandler.ManuallyAdjustingColor, cutout.Color);
            // Dragging the cutout by (5, -3) moves the section from (0, 0) to (5, -3) and the
            // cutout from (6, 4) to (11, 1). The original offset stays (6, 4).
            cutout.Drag(Micrometers(5), Micrometers(-3), Angle.Empty);
            data.SaveAdjustment();

            Assert.Equal(RefinementState.Refined, data.State);
            AssertPlacement(data.FinalSectionPlacement, 5, -3, 0);
            AssertPlacement(data.FinalCutoutPlacement, 11, 1, 0);
            Assert.Equal(6, data.OriginalCutoutOffset.OffsetX.Micrometers, 6);
            Assert.Equal(4, data.OriginalCutoutOffset.OffsetY.Micrometers, 6);

            data.AdjustPlacement();
            ((AnnotationLayer)fixture.Selection.CurrentLayer).Drag(Micrometers(20), Micrometers(20), Angle.Empty);
            // Cancelling drops the 20 um drag and keeps the last saved placement. Save or cancel
            // outside an adjustment throws.
            data.CancelAdjustment();
            Assert.Equal(RefinementState.Refined, data.State);
            AssertPlacement(data.FinalSectionPlacement, 5, -3, 0);
            Assert.Throws<InvalidOperationException>(() => data.SaveAdjustment());
            Assert.Throws<InvalidOperationException>(() => data.CancelAdjustment());
        }

        [Fact]
        public void SaveAdjustment_OfATurnedSectionWithATurnedCutout_KeepsTheCutoutOffsetInTheSection()
        {
            var section = AddSection(50, 20, layerRotationDegrees: 90);
            var offset = new PhysicalOffset(Micrometers(6), Micrometers(4), Angle.FromDegrees(10));
            var data = Track(factory.CreateFullyRefined(section, AddPreview(section), CutoutResolution, Um, offset, Micrometers(16), Micrometers(12)));
            data.Initialize(false);

            // A save without any drag must give back the (6, 4) offset in the section's own axes,
            // even with the section turned 90 degrees and the cutout a further 10.
            data.AdjustPlacement();
            data.SaveAdjustment();

            Assert.Equal(6, data.OriginalCutoutOffset.OffsetX.Micrometers, 6);
            Assert.Equal(4, data.OriginalCutoutOffset.OffsetY.Micrometers, 6);
        }

        [Fact]
        public async Task MarkForDeletion_NeedsAnAdjustment_AndRestoreReturnsToTheLatestResult()
        {
            var (data, section) = await AlignedSecondSection(seed: 99, placedX: 100, placedY: 0);
            // Marking and restoring are allowed only during an adjustment.
            Assert.Throws<InvalidOperationException>(() => data.MarkForDeletion());
            Assert.Throws<InvalidOperationException>(() => data.Restore());

            data.AdjustPlacement();
            data.MarkForDeletion();
            Assert.Equal(RefinementState.MarkedForDeletion, data.State);
            Assert.All(ResultAnnotations().Where(x => x.DisplayName.StartsWith(section.DisplayName)),
                x => Assert.Equal(RefinementAnnotationHandler.MarkedForDeletionColor, x.Color));
            // Restore returns to the state before the mark, here the failed full match.
            data.Restore();
            Assert.Equal(RefinementState.FailedOnFull, data.State);

            // a section marked for deletion when the template was made has no result yet: restored, it is unrefined
            var other = AddSection(200, 0);
            var marked = Track(factory.CreateMarkedForDeletion(other, AddPreview(other), CutoutResolution, Um, Offset(6, 4), Micrometers(16), Micrometers(12)));
            // True here, as for the second section in AlignedSecondSection; the fully refined
            // sections use false.
            marked.Initialize(true);
            Assert.Equal(RefinementState.MarkedForDeletion, marked.State);
            marked.Restore();
            Assert.Equal(RefinementState.UnRefined, marked.State);
        }

        [Fact]
        public void ApplyRefinement_OfAnUnmovedResult_LeavesATurnedSectionOnATurnedStageWhereItWas()
        {
            // The section is turned 10 degrees in its layer on a stage turned 30 degrees, centred
            // at (30, -10).
            var section = AddSection(30, -10, layerRotationDegrees: 10, stageRotationDegrees: 30);
            var data = Track(factory.CreateFullyRefined(section, AddPreview(section), CutoutResolution, Um, Offset(6, 4), Micrometers(16), Micrometers(12)));
            data.Initialize(false);

            // Applying an unmoved result must leave the origin and both rotations unchanged.
            data.ApplyRefinement();

            Assert.Equal(30, section.Origin.X.Value.Micrometers, 3);
            Assert.Equal(-10, section.Origin.Y.Value.Micrometers, 3);
            Assert.Equal(30, section.StageRotation.Degrees, 3);
            Assert.Equal(10, section.Rotation.Degrees, 3);
        }

        #endregion

        #region Helpers

        private static Length Micrometers(double value) => Length.FromMicrometers(value);

        private static PhysicalOffset Offset(double x, double y) => new PhysicalOffset(Micrometers(x), Micrometers(y), Angle.Empty);

        /// <summary>
        /// Returns its argument after recording it for cleanup in Dispose.
        /// </summary>
        private ISectionRefinementData Track(ISectionRefinementData data)
        {
            madeData.Add(data);
            return data;
        }

        /// <summary>The first section at (0, 0), made fully refined from a template 6 um right and 4 um up of its centre.</summary>
        private (ISectionRefinementData, IAnnotationLayer) FullyRefinedFirstSection()
        {
            // The true centre is registered before the layer is made, so the viewer already draws
            // this section.
            trueSections.Add(Tuple.Create(0.0, 0.0, 7));
            var section = AddSection(0, 0);
            var data = Track(factory.CreateFullyRefined(section, AddPreview(section), CutoutResolution, Um, Offset(6, 4), Micrometers(16), Micrometers(12)));
            data.Initialize(false);
            return (data, section);
        }

        /// <summary>
        /// A second section, truly at (100, 0) with the texture of the seed (7: the first section's), placed where given,
        /// made as the step makes it and aligned to the first section as RunRefinement does: not before it is initialized.
        /// </summary>
        private async Task<(ISectionRefinementData, IAnnotationLayer)> AlignedSecondSection(int seed, double placedX, double placedY)
        {
            var (first, _) = FullyRefinedFirstSection();
            trueSections.Add(Tuple.Create(100.0, 0.0, seed));
            var section = AddSection(placedX, placedY);
            // Create, unlike CreateFullyRefined, takes no cutout offset and starts UnRefined.
            var data = Track(factory.Create(section, AddPreview(section), CutoutResolution, Um, Micrometers(16), Micrometers(12)));
            Assert.Equal(RefinementState.UnRefined, data.State);
            // AlignTo before Initialize throws, so the step must initialize every section before
            // aligning it.
            await Assert.ThrowsAsync<InvalidOperationException>(() => data.AlignTo(first));

            data.Initialize(true);
            await data.AlignTo(first);
            return (data, section);
        }

        /// <summary>
        /// The stage rotation goes into the origin's angle, and the layer rotation is a separate
        /// argument. Every section is 40 x 30 um with a unique name.
        /// </summary>
        private IAnnotationLayer AddSection(double x, double y, double layerRotationDegrees = 0, double stageRotationDegrees = 0)
        {
            var origin = new Position(Micrometers(x), Micrometers(y), Length.Empty, Angle.FromDegrees(stageRotationDegrees));
            return fixture.Layers.CreateAnnotationLayer("S" + Guid.NewGuid().ToString("N"), null, origin, Angle.FromDegrees(layerRotationDegrees),
                Micrometers(40), Micrometers(30), fixture.AnnotationManager, false, false, false, true);
        }

        private ITileLayer AddPreview(IAnnotationLayer section)
        {
            // The preview has the section's origin and size, without a turn of its own.
            var preview = new TileLayer(section.DisplayName + " Preview", section.Origin, Micrometers(40), Micrometers(30), Angle.Empty,
                Micrometers(40), fixture.TileLayerManager);
            fixture.Layers.AddLayer(preview);
            return preview;
        }

        private List<IAnnotationLayer> ResultAnnotations()
        {
            // The preview group can be absent until the first result exists, in which case an
            // empty list is returned.
            var group = fixture.Workflow.ATSectionRefinementPreviewGroup;
            return group == null ? new List<IAnnotationLayer>() : group.Layers.OfType<IAnnotationLayer>().ToList();
        }

        private static void AssertPlacement(IRectanglePosition placement, double x, double y, double degrees)
        {
            // Compared to 3 decimal places, a thousandth of a micrometer.
            Assert.Equal(x, placement.X.Micrometers, 3);
            Assert.Equal(y, placement.Y.Micrometers, 3);
            Assert.Equal(degrees, placement.R.Degrees, 3);
        }

        /// <summary>A grey level for each square micrometer of a section's texture.</summary>
        private static int Texture(int seed, int u, int v)
        {
            // Unchecked, so the multiplications wrap instead of throwing. Masking with 0xff keeps
            // a grey level from 0 to 255.
            unchecked
            {
                var h = seed * 73856093 ^ u * 19349663 ^ v * 83492791;
                h ^= h >> 13;
                h *= 0x5bd1e995;
                h ^= h >> 15;
                return (h & 0xff);
            }
        }

        /// <summary>The viewer's image of a field of view (not turned): each pixel shows the texture of the section it lies in.</summary>
        private Bitmap RenderSections(FovRectangle fov, Length pixelSize)
        {
            // Pixel counts come from the field of view divided by the pixel size, rounded. For
            // example, 16 um at 1 um a pixel gives 16 pixels.
            var width = (int)Math.Round(fov.Width.Meters / pixelSize.Meters);
            var height = (int)Math.Round(fov.Height.Meters / pixelSize.Meters);
            var bitmap = new Bitmap(width, height);
            for (var j = 0; j < height; j++)
            {
                for (var i = 0; i < width; i++)
                {
                    // Each pixel's centre is measured from the middle of the view. With a width of
                    // 16, i = 0 lies 7.5 pixels left of the centre. Rows run down while y runs up,
                    // so y subtracts.
                    var x = (fov.X.Meters + (i + 0.5 - width / 2.0) * pixelSize.Meters) * 1e6;
                    var y = (fov.Y.Meters - (j + 0.5 - height / 2.0) * pixelSize.Meters) * 1e6;
                    var value = 0;
                    foreach (var section in trueSections)
                    {
                        var u = x - section.Item1;
                        var v = y - section.Item2;
                        // Half of 40 x 30 um. A pixel outside every true section stays black, and
                        // later sections overwrite earlier ones.
                        if (Math.Abs(u) < 20 && Math.Abs(v) < 15)
                        {
                            // Flooring gives each square micrometer a single value. The texture
                            // depends only on the seed and the offset from the true centre, so
                            // sections sharing a seed look alike wherever they lie.
                            value = Texture(section.Item3, (int)Math.Floor(u), (int)Math.Floor(v));
                        }
                    }

                    bitmap.SetPixel(i, j, Color.FromArgb(value, value, value));
                }
            }

            return bitmap;
        }

        /// <summary>Writes a part (from left, top) of a texture's pixels to an image file in the test's folder.</summary>
        private string WriteTexture(string name, int width, int height, int seed, int left, int top)
        {
            Directory.CreateDirectory(imageFolder);
            var file = Path.Combine(imageFolder, name);
            using (var bitmap = new Bitmap(width, height))
            {
                for (var j = 0; j < height; j++)
                {
                    for (var i = 0; i < width; i++)
                    {
                        // Pixel (i, j) shows texture cell (left + i, top + j). A file written with
                        // another left and top is the same texture shifted by whole pixels, which
                        // is what the matcher tests rely on.
                        var value = Texture(seed, left + i, top + j);
                        bitmap.SetPixel(i, j, Color.FromArgb(value, value, value));
                    }
                }

                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }

            return file;
        }

        #endregion
    }
}
