// Stand-in for the host's UI dispatcher (Maps.Plugins.Services): runs the action at once, on the calling thread.
using System;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services
{
    /// <summary>The stand-in dispatcher: Invoke runs the action at once, on the calling thread.</summary>
    public class ImmediateDispatcherService : IDispatcherService
    {
        /// <summary>How many actions were run.</summary>
        public int InvokeCount { get; private set; }

        public void Invoke(Action action)
        {
            InvokeCount++;
            action();
        }
    }
}
