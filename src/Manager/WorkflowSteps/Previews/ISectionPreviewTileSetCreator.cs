/*
 * Declares creation of section preview tile layers in a given preview group. A preview is either
 * made new with the current microscope settings or copied from an existing preview onto another
 * section, and both are placed by precomputed creation parameters.
 */
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews
{
    public interface ISectionPreviewTileSetCreator
    {
        ITileLayer CreatePreviewWithCurrentMicroscopeSettings(IAnnotationLayer section, ILayerGroup sectionPreviewLayerGroup, ISectionPreviewCreationParameters sectionPreviewCreationParameters);

        ITileLayer CopyPreviewToOtherSection(ITileLayer previewToCopy, ILayerGroup sectionPreviewLayerGroup,
                                             IAnnotationLayer sectionToCopyPreviewTo,
                                             ISectionPreviewCreationParameters sectionPreviewCreationParameters);
    }
}
