// Stand-in for the host's viewer suspension (Maps.Plugins.Services): nothing is drawn, so a suspension does nothing.
using System;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services
{
    /// <summary>The stand-in viewer suspension: each suspension is a disposable that does nothing.</summary>
    public class RecordingViewerSuspendService : IViewerSuspendService
    {
        public IDisposable SuspendDrawing(string reason)
        {
            return new Suspension();
        }

        private sealed class Suspension : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
