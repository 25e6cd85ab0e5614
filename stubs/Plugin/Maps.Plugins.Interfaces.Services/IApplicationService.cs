// Stand-in for the host's application service (Maps.Plugins.Interfaces.Services): the open project and the viewer mode.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>The host application: its open project.</summary>
    public interface IApplicationService
    {
        /// <summary>The open project, or null.</summary>
        IProjectInfo CurrentProject { get; }

        /// <summary>Raised after a project was opened or closed.</summary>
        event EventHandler CurrentProjectChanged;

        /// <summary>Whether the host runs as the offline viewer (no microscope).</summary>
        bool IsOfflineViewer { get; }
    }
}
