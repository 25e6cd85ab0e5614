// Stand-in for the host's hot-key service (Maps.Plugins.Services): keys a test holds down, and key events a test raises.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services
{
    /// <summary>
    ///     The stand-in hot-key service: SetKeyPressed holds a key down (IsKeyPressed), RaiseKeyDown/RaiseKeyUp raise the events.
    ///     Its handlers are kept as plain delegates so that the class loads where WPF's PresentationCore is missing
    ///     (Mono); only subscribing and raising need KeyEventArgs.
    /// </summary>
    public class InMemoryHotKeysService : IApplicationHotKeysService
    {
        private readonly HashSet<Key> pressedKeys = new HashSet<Key>();
        private Delegate keyDownHandlers;
        private Delegate keyUpHandlers;

        public event AppKeyEventHandler AppKeyDownPressed
        {
            add { keyDownHandlers = Delegate.Combine(keyDownHandlers, value); }
            remove { keyDownHandlers = Delegate.Remove(keyDownHandlers, value); }
        }

        public event AppKeyEventHandler AppKeyUpPressed
        {
            add { keyUpHandlers = Delegate.Combine(keyUpHandlers, value); }
            remove { keyUpHandlers = Delegate.Remove(keyUpHandlers, value); }
        }

        /// <summary>Whether anything subscribed to AppKeyDownPressed.</summary>
        public bool HasKeyDownSubscribers
        {
            get { return keyDownHandlers != null; }
        }

        /// <summary>Whether anything subscribed to AppKeyUpPressed.</summary>
        public bool HasKeyUpSubscribers
        {
            get { return keyUpHandlers != null; }
        }

        public bool IsKeyPressed(Key key)
        {
            return pressedKeys.Contains(key);
        }

        /// <summary>Holds the key down (true) or lets it go (false).</summary>
        public void SetKeyPressed(Key key, bool pressed)
        {
            if (pressed)
            {
                pressedKeys.Add(key);
            }
            else
            {
                pressedKeys.Remove(key);
            }
        }

        /// <summary>Raises AppKeyDownPressed with the given event data.</summary>
        public void RaiseKeyDown(KeyEventArgs args)
        {
            var handlers = keyDownHandlers as AppKeyEventHandler;
            handlers?.Invoke(this, args);
        }

        /// <summary>Raises AppKeyUpPressed with the given event data.</summary>
        public void RaiseKeyUp(KeyEventArgs args)
        {
            var handlers = keyUpHandlers as AppKeyEventHandler;
            handlers?.Invoke(this, args);
        }
    }
}
