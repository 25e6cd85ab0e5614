/*
 * Classifies layers as array tomography layers and reports their kind. GUIDs of layers already
 * confirmed are cached so that repeated checks skip the data-service lookup. Tile layers take
 * their answer from their parent; annotation layers and groups qualify when the data service has
 * parameters for them, and their type is read from those parameters. The cache is emptied when the
 * project changes or when a sample array group is being removed, and loses single entries as
 * layers are removed.
 */
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public class ArrayTomoLayerTypeIdentifierService : IArrayTomoLayerTypeIdentifierService
    {
        readonly IArrayTomoDataService arrayTomoDataService;
        readonly ILayersManagerService layersManagerService;
        /// <summary>
        /// Only positive results are cached, so a layer that is not an array tomography layer is
        /// queried again on every check.
        /// </summary>
        readonly HashSet<Guid> arrayTomoLayersInCurrentProjectCache = new HashSet<Guid>();

        public ArrayTomoLayerTypeIdentifierService(IArrayTomoDataService arrayTomoDataService, ILayersManagerService layersManagerService, IApplicationService applicationService)
        {
            this.arrayTomoDataService = arrayTomoDataService;
            this.layersManagerService = layersManagerService;
            layersManagerService.LayerBeingRemoved += (sender, args) =>
            {
                // Ensure the cache is clear, so e.g. load from eds file will work as expected
                if (GetArrayTomoLayerType(args.Layer) == ArrayTomoLayerType.SampleArrayGroup)
                {
                    arrayTomoLayersInCurrentProjectCache.Clear();
                }
            };
            // Remove does nothing when the GUID was never cached.
            layersManagerService.LayerRemoved += (sender, args) => arrayTomoLayersInCurrentProjectCache.Remove(args.Layer.Guid);
            applicationService.CurrentProjectChanged += (sender, args) => arrayTomoLayersInCurrentProjectCache.Clear();

        }

        public ArrayTomoLayerType GetArrayTomoLayerType(ILayer layer)
        {
            // A tile layer is reported as Tileset without consulting parameters; annotation layers
            // and groups report their stored type, and anything else, including null, yields None.
            if (layer != null && IsLayerFromArrayTomo(layer))
            {
                if (layer is ITileLayer)
                {
                    return ArrayTomoLayerType.Tileset;
                }

                if (layer is IAnnotationLayer)
                {
                    return arrayTomoDataService.GetParameters(layer as IAnnotationLayer).ArrayTomoLayerType;
                }

                if (layer is ILayerGroup)
                {
                    return arrayTomoDataService.GetParameters(layer as ILayerGroup).ArrayTomoLayerType;
                }
            }
            return ArrayTomoLayerType.None;
        }

        public bool IsLayerFromArrayTomo(ILayer layer)
        {
            if (layer != null && arrayTomoLayersInCurrentProjectCache.Contains(layer.Guid))
            {
                return true;
            }
            if (layer is ITileLayer)
            {
                // Recurses on the parent group; a missing parent arrives as null, fails every
                // check below and returns false.
                return IsLayerFromArrayTomo(layersManagerService.FindParent(layer.Guid));
            }
            if (layer is IAnnotationLayer)
            {
                var annotationLayer = layer as IAnnotationLayer;
                if (arrayTomoDataService.GetParameters(annotationLayer) != null)
                {
                    arrayTomoLayersInCurrentProjectCache.Add(annotationLayer.Guid);
                    return true;
                }
            }
            if (layer is ILayerGroup)
            {
                var layerGroup = layer as ILayerGroup;
                if (arrayTomoDataService.GetParameters(layerGroup) != null)
                {
                    arrayTomoLayersInCurrentProjectCache.Add(layerGroup.Guid);
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
