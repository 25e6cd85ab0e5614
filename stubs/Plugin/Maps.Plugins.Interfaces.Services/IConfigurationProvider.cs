// Stand-in for the host's plug-in configuration provider (Maps.Plugins.Interfaces.Services): plug-in registration and per-plug-in project folders.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Knows the plug-ins' folders in the open project.</summary>
    public interface IConfigurationProvider
    {
        /// <summary>Registers a plug-in under a name (its folder name in projects).</summary>
        void Register(Guid pluginGuid, string name);

        /// <summary>The folder of the plug-in in the current project.</summary>
        string GetPluginProjectFolder(Guid pluginGuid);
    }
}
