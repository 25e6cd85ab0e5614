// Stand-in for the host's hot-key service (Maps.Plugins.Interfaces.Services): application-wide key presses.
using System;
using System.Windows.Input;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Application-wide hot keys.</summary>
    public interface IApplicationHotKeysService
    {
        /// <summary>Raised when a key goes down anywhere in the application.</summary>
        event AppKeyEventHandler AppKeyDownPressed;

        /// <summary>Raised when a key goes up anywhere in the application.</summary>
        event AppKeyEventHandler AppKeyUpPressed;

        /// <summary>Whether the key is held down now.</summary>
        bool IsKeyPressed(Key key);
    }
}
