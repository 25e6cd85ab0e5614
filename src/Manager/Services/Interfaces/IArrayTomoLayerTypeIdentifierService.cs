/*
 * Declares how a layer is sorted into an array tomography layer type, and a check whether it
 * belongs to array tomography at all.
 */
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface IArrayTomoLayerTypeIdentifierService
    {
        ArrayTomoLayerType GetArrayTomoLayerType(ILayer layer);
        bool IsLayerFromArrayTomo(ILayer layer);
    }
}
