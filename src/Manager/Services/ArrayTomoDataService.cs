/*
 * Stores the plugin's parameter objects for sections and layer groups in two layer data caches,
 * both identified by the plugin Guid. The get, get-or-create and remove calls are forwarded to the
 * matching cache for each layer kind. The service also supplies the plugin's project data folder
 * and creates it on demand.
 */
namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    using System.IO;

    using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;

    using Maps.Plugins.Interfaces;
    using Maps.Plugins.Interfaces.Services;

    using Maps.Plugins.Services.Identifiers;
    using Maps.Plugins.Services.Layers.DataCache;

    /// <summary>
    /// The class responsible for performing data management operations.
    /// </summary>
    public class ArrayTomoDataService : IArrayTomoDataService
    {
        private readonly IConfigurationProvider configurationProvider;
        private readonly ILayerDataCache<SectionParameters> sectionDataCache;
        private readonly ILayerDataCache<LayerGroupParameters> layerGroupDataCache;

        public ArrayTomoDataService(IConfigurationProvider configurationProvider)
        {
            this.configurationProvider = configurationProvider;
            // Section parameters live in an annotation-layer cache and group parameters in a
            // group-layer cache; both use the plugin Guid.
            this.sectionDataCache = new AnnotationLayerDataCache<SectionParameters>(PluginGuidHolder.Guid);
            this.layerGroupDataCache = new GroupLayerDataCache<LayerGroupParameters>(PluginGuidHolder.Guid);
        }

        /// <summary>
        /// Passes the cache's result through as is; callers such as ArrayTomoCleanUpService check
        /// it for null before use.
        /// </summary>
        public SectionParameters GetParameters(IAnnotationLayer section)
        {
            return sectionDataCache.GetParameters(section);
        }

        /// <summary>
        /// Used when parameters must exist, for example when registering section cleanup so they
        /// are kept for the Destroyed handler.
        /// </summary>
        public SectionParameters GetOrCreateParameters(IAnnotationLayer section)
        {
            return sectionDataCache.GetOrCreateParameters(section);
        }

        public void RemoveParameters(IAnnotationLayer section)
        {
            sectionDataCache.RemoveParameters(section);
        }

        public LayerGroupParameters GetParameters(ILayerGroup group)
        {
            return layerGroupDataCache.GetParameters(group);
        }

        public LayerGroupParameters GetOrCreateParameters(ILayerGroup group)
        {
            return layerGroupDataCache.GetOrCreateParameters(group);
        }

        public void RemoveParameters(ILayerGroup group)
        {
            layerGroupDataCache.RemoveParameters(group);
        }

        /// <summary>
        /// Each plugin instance is working with the data folder created within the project folder.
        /// </summary>
        public string ArrayTomoDataFolder
        {
            // Every read checks the disk; Directory.CreateDirectory also creates any missing
            // parent folders, so the returned path exists afterwards.
            get
            {
                string arrayTomoGuidFolder = configurationProvider.GetPluginProjectFolder(PluginGuidHolder.Guid);
                if (!Directory.Exists(arrayTomoGuidFolder))
                {
                    Directory.CreateDirectory(arrayTomoGuidFolder);
                }

                return arrayTomoGuidFolder;
            }
        }
    }
}
