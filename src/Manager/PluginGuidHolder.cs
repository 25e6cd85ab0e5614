/*
 * Fixed identifier that AnnotationManager and LayerGroupControlPlugin compare PluginGuid values
 * against.
 */
using System;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    public static class PluginGuidHolder
    {
        public static readonly Guid Guid = new Guid("{8FF4687E-5925-4e7e-BC95-011BFD577260}");    
    }
}
