// Stand-in for the host's annotation manager (Maps.Plugins.Interfaces): the plug-in part that serves annotation layers.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface IAnnotationManager
    {
        string AnnotationDefaultName { get; }

        string DisplayName { get; }

        Guid PluginGuid { get; }

        bool CanServe(IAnnotationLayer layer);

        /// <summary>Called when an annotation layer served by this manager is created; false refuses it.</summary>
        bool OnCreateNewAnnotationLayer(IAnnotationLayer layer);
    }
}
