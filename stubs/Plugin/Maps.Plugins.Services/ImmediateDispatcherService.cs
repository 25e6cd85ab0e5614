// Stand-in for the host's UI dispatcher (Maps.Plugins.Services): runs the action at once, on the calling thread.
using System;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services
{
    /// <summary>The stand-in dispatcher: Invoke runs the action at once, on the calling thread.</summary>
    public class ImmediateDispatcherService : IDispatcherService
    {
        public void Invoke(Action action)
        {
            action();
        }
    }
}
