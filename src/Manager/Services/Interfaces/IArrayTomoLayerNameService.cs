/*
 * Declares naming for array tomography layers: default sample and tile set array names, section,
 * preview and refinement preview group names, and generated section names.
 */
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface IArrayTomoLayerNameService
    {
        string DefaultSampleArrayName { get; }
        /// <summary>
        /// Pads value with leading zeros up to the given digit count.
        /// </summary>
        string FillNumberWithZeros(int value, int digits);
        string GenerateSectionName(int sectionIndex);
        string SectionGroupName { get; }
        string SectionPreviewGroupName { get; }
        string SectionRefinementPreviewGroupName { get; }
        string DefaultTileSetArrayName { get; }
        string SectionPreviewPostfix { get; }
        void RegisterTileSetArrayForNamingChange(ILayerGroup tileSetArrayGroup);
        string GetSectionPreviewNameForSection(IAnnotationLayer section);
    }
}
