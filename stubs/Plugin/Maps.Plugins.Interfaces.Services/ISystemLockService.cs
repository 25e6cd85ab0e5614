// Stand-in for the host's system lock (Maps.Plugins.Interfaces.Services): whether the user tools are locked (e.g. during an acquisition).
using System;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Whether the host's tools are locked.</summary>
    public interface ISystemLockService
    {
        bool IsLocked { get; }

        event EventHandler IsLockedChanged;
    }
}
