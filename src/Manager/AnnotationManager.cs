/*
 * Claims annotation layers for this plugin by comparing each layer's PluginGuid with the shared
 * PluginGuidHolder value; layers from other plugins are refused both when served and when newly
 * created.
 */
using System;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    public class AnnotationManager : IAnnotationManager
    {
        public string AnnotationDefaultName => "Section";

        public bool CanServe(IAnnotationLayer layer)
        {
            return layer.PluginGuid == this.PluginGuid;
        }

        public string DisplayName => "Annotation Manager";

        /// <summary>
        /// Only reports acceptance; no layer state is changed here.
        /// </summary>
        public bool OnCreateNewAnnotationLayer(IAnnotationLayer layer)
        {
            if (layer.PluginGuid != this.PluginGuid)
            {
                return false;
            }

            return true;
        }

        public System.Guid PluginGuid
        {
            get { return PluginGuidHolder.Guid; }
        }
    }
}
