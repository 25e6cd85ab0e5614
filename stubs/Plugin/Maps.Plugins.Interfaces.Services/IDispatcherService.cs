// Stand-in for the host's UI dispatcher (Maps.Plugins.Interfaces.Services): runs an action on the UI thread.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Runs actions on the UI thread.</summary>
    public interface IDispatcherService
    {
        /// <summary>Runs the action on the UI thread and returns when it is done.</summary>
        void Invoke(Action action);
    }
}
