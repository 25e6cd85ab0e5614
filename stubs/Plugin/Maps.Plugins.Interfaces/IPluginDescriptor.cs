// Stand-in for the host's plug-in description (Maps.Plugins.Interfaces): name, version, identity and activation.
using System;

namespace Maps.Plugins.Interfaces
{
    /// <summary>What a plug-in tells the host about itself.</summary>
    public interface IPluginDescriptor
    {
        string DisplayName { get; }

        Version Version { get; }

        Guid PluginGuid { get; }

        /// <summary>The state the host restores for the plug-in; may be null.</summary>
        IApplicationState DefaultState { get; }

        /// <summary>Whether the plug-in is usable (licensed and enabled).</summary>
        bool Active { get; }
    }
}
