// Stand-in for the host's plug-in dependency declaration (Maps.Plugins.Interfaces): the plug-ins that must be loaded/initialized first.
using System;
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces
{
    /// <summary>The plug-ins (by Guid) a plug-in depends on.</summary>
    public interface IPluginDependencies
    {
        /// <summary>Plug-ins that must be present.</summary>
        IList<Guid> PluginDependencies { get; }

        /// <summary>Plug-ins that must be initialized before this one.</summary>
        IList<Guid> InitializationDependencies { get; }
    }
}
