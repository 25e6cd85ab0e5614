// Stand-in for the host's project manager (Maps.Plugins.Interfaces.Services): tells when the open project changes.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Manages the open project.</summary>
    public interface IProjectManagerService
    {
        /// <summary>Raised after a project was opened or closed.</summary>
        event EventHandler CurrentProjectChanged;
    }
}
