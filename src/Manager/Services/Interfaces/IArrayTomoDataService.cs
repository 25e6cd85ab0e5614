/*
 * Contract for parameter storage tied to a data folder. Sections map to SectionParameters and
 * layer groups to LayerGroupParameters, and each has get, get-or-create and remove operations.
 */
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface IArrayTomoDataService
    {
        string ArrayTomoDataFolder { get; }
        SectionParameters GetParameters(IAnnotationLayer section);
        SectionParameters GetOrCreateParameters(IAnnotationLayer section);
        void RemoveParameters(IAnnotationLayer section);

        LayerGroupParameters GetParameters(ILayerGroup group);
        LayerGroupParameters GetOrCreateParameters(ILayerGroup group);
        void RemoveParameters(ILayerGroup group);
    }
}
