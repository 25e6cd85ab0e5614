/*
 * Builds section refinement objects that share the matcher, calculator factory, image generator
 * and file wrappers. Each call also creates a new annotation handler and a new image file handler
 * for its section. Create yields an UnRefined section that still has to be aligned. The other two
 * rebuild a section from a saved cutout offset without any matching, in the Refined or
 * MarkedForDeletion state. The pixelSize argument becomes the target pixel size used for rendering
 * and matching.
 */
using System.Drawing;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces;

using SystemInterface.IO;

namespace Rendario.Applications.Perseus.Plugin
{
    namespace ArrayTomography.Plugin.Manager.WorkflowSteps
    {
        public class SectionRefinementFactory : ISectionRefinementFactory
        {
            /// <summary>
            /// Called once per created section, so no two refinement objects share an annotation
            /// handler.
            /// </summary>
            private readonly IRefinementAnnotationHandlerFactory refinementAnnotationHandlerFactory;
            private readonly IRefinementImageMatcher refinementImageMatcher;
            private readonly IRefinementCutoutRegionCalculatorFactory refinementCutoutRegionCalculatorFactory;
            private readonly Refinement.IRefinementImageGenerator refinementImageGenerator;
            private readonly IFile fileWrap;
            /// <summary>
            /// The path and directory wrappers are used only to build each section's image file
            /// handler.
            /// </summary>
            private readonly IPath pathWrap;
            private readonly IDirectory directoryWrap;

            public SectionRefinementFactory(
                IRefinementAnnotationHandlerFactory refinementAnnotationHandlerFactory,
                IRefinementImageMatcher refinementImageMatcher,
                IRefinementCutoutRegionCalculatorFactory refinementCutoutRegionCalculatorFactory,
                Refinement.IRefinementImageGenerator refinementImageGenerator,
                IFile fileWrap,
                IPath pathWrap,
                IDirectory directoryWrap)
            {
                this.refinementAnnotationHandlerFactory = refinementAnnotationHandlerFactory;
                this.refinementImageMatcher = refinementImageMatcher;
                this.refinementCutoutRegionCalculatorFactory = refinementCutoutRegionCalculatorFactory;
                this.refinementImageGenerator = refinementImageGenerator;
                this.fileWrap = fileWrap;
                this.pathWrap = pathWrap;
                this.directoryWrap = directoryWrap;
            }
            /// <summary>
            /// The image file handler is named from the section's DisplayName. The new section has
            /// no cutout offset yet; AlignTo copies one from the reference section.
            /// </summary>
            public ISectionRefinementData Create(IAnnotationLayer section, ITileLayer previewImageLayer, Size cutoutResolution, Length pixelSize, Length cutoutWidth, Length cutoutHeight) =>
                new SectionRefinementData(
                    refinementAnnotationHandlerFactory.Create(section),
                    new Refinement.RefinementImageFileHandler(section.DisplayName, pathWrap, directoryWrap),
                    previewImageLayer,
                    pixelSize,
                    cutoutWidth,
                    cutoutHeight,
                    cutoutResolution,
                    refinementImageMatcher,
                    refinementCutoutRegionCalculatorFactory,
                    fileWrap,
                    refinementImageGenerator);

            /// <summary>
            /// The section counts as already refined at its original placement, with the cutout
            /// placed at cutoutOffset; no image matching runs. The caller still has to call
            /// Initialize to draw the results and write the images.
            /// </summary>
            public ISectionRefinementData CreateFullyRefined(IAnnotationLayer section, ITileLayer previewImageLayer, Size cutoutResolution, Length pixelSize, PhysicalOffset cutoutOffset, Length cutoutWidth, Length cutoutHeight) =>
                new SectionRefinementDataWithInitialState(
                    refinementAnnotationHandlerFactory.Create(section),
                    new Refinement.RefinementImageFileHandler(section.DisplayName, pathWrap, directoryWrap),
                    previewImageLayer,
                    pixelSize,
                    cutoutWidth,
                    cutoutHeight,
                    cutoutResolution,
                    cutoutOffset,
                    refinementImageMatcher,
                    refinementCutoutRegionCalculatorFactory,
                    fileWrap,
                    refinementImageGenerator,
                    RefinementState.Refined);

            /// <summary>
            /// Same as CreateFullyRefined but starts in MarkedForDeletion. Restore on such a
            /// section returns to UnRefined until it is aligned or adjusted.
            /// </summary>
            public ISectionRefinementData CreateMarkedForDeletion(IAnnotationLayer section, ITileLayer previewImageLayer, Size cutoutResolution, Length pixelSize, PhysicalOffset cutoutOffset, Length cutoutWidth, Length cutoutHeight) =>
                new SectionRefinementDataWithInitialState(
                    refinementAnnotationHandlerFactory.Create(section),
                    new Refinement.RefinementImageFileHandler(section.DisplayName, pathWrap, directoryWrap),
                    previewImageLayer,
                    pixelSize,
                    cutoutWidth,
                    cutoutHeight,
                    cutoutResolution,
                    cutoutOffset,
                    refinementImageMatcher,
                    refinementCutoutRegionCalculatorFactory,
                    fileWrap,
                    refinementImageGenerator,
                    RefinementState.MarkedForDeletion);
        }
    }
}
