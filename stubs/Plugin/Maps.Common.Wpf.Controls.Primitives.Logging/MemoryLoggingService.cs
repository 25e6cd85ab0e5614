// Stand-in for the host's log and performance log (Maps.Common.Wpf.Controls.Primitives.Logging): keeps every info/error entry in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Common.Services.Logging;
using Rendario.Applications.Common.Services.PerformanceLoggingService;

namespace Maps.Common.Wpf.Controls.Primitives.Logging
{
    /// <summary>The stand-in log: keeps every info/error entry in memory; performance measurements are not kept.</summary>
    public class MemoryLoggingService : ILoggingService, IPerformanceLoggingService
    {
        private readonly List<LogEntry> entries = new List<LogEntry>();
        private readonly object sync = new object();

        /// <summary>The info and error entries, in order.</summary>
        public IReadOnlyList<LogEntry> Entries
        {
            get
            {
                lock (sync)
                {
                    return entries.ToList();
                }
            }
        }

        public void LogInfo(string message, Originator originator)
        {
            Add(new LogEntry(message));
        }

        public void LogError(string message, Originator originator, Exception exception)
        {
            Add(new LogEntry(message));
        }

        public IPerformanceLog Log(string tag, Originator originator, params string[] parameters)
        {
            return new PerformanceLogEntry();
        }

        private void Add(LogEntry entry)
        {
            lock (sync)
            {
                entries.Add(entry);
            }
        }
    }
}
