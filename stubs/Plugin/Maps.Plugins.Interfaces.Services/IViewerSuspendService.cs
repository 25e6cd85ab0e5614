// Stand-in for the host's viewer suspension (Maps.Plugins.Interfaces.Services): stops the viewer redrawing until the returned object is disposed.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Suspends the viewer's drawing.</summary>
    public interface IViewerSuspendService
    {
        /// <summary>Suspends drawing (for the given reason) until the result is disposed.</summary>
        IDisposable SuspendDrawing(string reason);
    }
}
