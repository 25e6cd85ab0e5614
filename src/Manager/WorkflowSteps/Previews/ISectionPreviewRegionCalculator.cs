/*
 * Declares how the preview region of a section is computed, either directly from the section or
 * from the section plus an offset. The offset is measured from an existing preview tile set to its
 * associated section without the stage R. CalculateSectionPreviewLocationWithOffset accepts such
 * an offset together with any section.
 */
using Rendario.Applications.Perseus.Base.Types;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews
{
    public interface ISectionPreviewRegionCalculator
    {
        ISectionPreviewCreationParameters CalculateSectionPreviewLocation(IAnnotationLayer section);
        ISectionPreviewOffsetWithoutStageR CalculatePreviewOffsetFromSection(ITileLayer previewTileSet, IAnnotationLayer associatedSection);

        ISectionPreviewCreationParameters CalculateSectionPreviewLocationWithOffset(IAnnotationLayer section,
                                                                                    ISectionPreviewOffsetWithoutStageR offset);
    }
    
    public interface ISectionPreviewCreationParameters
    {
        Position Origin { get; }
        Angle ScanRotation { get; }
        Length Width { get; }
        Length Height { get; }
    }

    public interface ISectionPreviewOffsetWithoutStageR
    {
        Length X { get; }
        Length Y { get; }
        Angle R { get; }
    }

}
