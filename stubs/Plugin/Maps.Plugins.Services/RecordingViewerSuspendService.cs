// Stand-in for the host's viewer suspension (Maps.Plugins.Services): counts suspensions until they are disposed.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services
{
    /// <summary>The stand-in viewer suspension: records each reason and counts the suspensions still running.</summary>
    public class RecordingViewerSuspendService : IViewerSuspendService
    {
        private readonly List<string> reasons = new List<string>();

        /// <summary>The reasons of every suspension asked for, in order.</summary>
        public IReadOnlyList<string> Reasons
        {
            get { return reasons.AsReadOnly(); }
        }

        /// <summary>How many suspensions are not disposed yet.</summary>
        public int ActiveSuspensions { get; private set; }

        /// <summary>Whether drawing is suspended now.</summary>
        public bool IsSuspended
        {
            get { return ActiveSuspensions > 0; }
        }

        public IDisposable SuspendDrawing(string reason)
        {
            reasons.Add(reason);
            ActiveSuspensions++;
            return new Suspension(this);
        }

        private sealed class Suspension : IDisposable
        {
            private RecordingViewerSuspendService owner;

            public Suspension(RecordingViewerSuspendService owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                if (owner != null)
                {
                    owner.ActiveSuspensions--;
                    owner = null;
                }
            }
        }
    }
}
