// Stand-in for one measurement of the host's performance log (Maps.Common.Wpf.Controls.Primitives.Logging): timed from creation to Dispose.
using System;
using System.Diagnostics;
using Maps.Common.Services.Logging;
using Rendario.Applications.Common.Services.PerformanceLoggingService;

namespace Maps.Common.Wpf.Controls.Primitives.Logging
{
    /// <summary>One measurement of MemoryLoggingService: runs from its creation until it is disposed.</summary>
    public class PerformanceLogEntry : IPerformanceLog
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public PerformanceLogEntry(string tag, Originator originator, string[] parameters)
        {
            Tag = tag;
            Originator = originator;
            Parameters = parameters;
        }

        public string Tag { get; }

        public Originator Originator { get; }

        public string[] Parameters { get; }

        /// <summary>Whether the measurement has ended.</summary>
        public bool IsFinished { get; private set; }

        /// <summary>The measured time (up to now while it runs).</summary>
        public TimeSpan Elapsed
        {
            get { return stopwatch.Elapsed; }
        }

        public void Dispose()
        {
            if (!IsFinished)
            {
                stopwatch.Stop();
                IsFinished = true;
            }
        }
    }
}
