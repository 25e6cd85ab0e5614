// Stand-in for the host's hot-key service (Maps.Plugins.Services): no key is ever pressed and no key event is raised.
using System.Windows.Input;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services
{
    /// <summary>
    ///     The stand-in hot-key service: no key is pressed and the events are never raised, so subscribing keeps no
    ///     handler (no field of a handler type: the class loads where WPF's PresentationCore is missing, Mono).
    /// </summary>
    public class InMemoryHotKeysService : IApplicationHotKeysService
    {
        public event AppKeyEventHandler AppKeyDownPressed
        {
            add { }
            remove { }
        }

        public event AppKeyEventHandler AppKeyUpPressed
        {
            add { }
            remove { }
        }

        public bool IsKeyPressed(Key key)
        {
            return false;
        }
    }
}
