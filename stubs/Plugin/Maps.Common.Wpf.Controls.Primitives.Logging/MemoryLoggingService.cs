// Stand-in for the host's log and performance log (Maps.Common.Wpf.Controls.Primitives.Logging): keeps every entry in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Maps.Common.Services.Logging;
using Rendario.Applications.Common.Services.PerformanceLoggingService;

namespace Maps.Common.Wpf.Controls.Primitives.Logging
{
    /// <summary>
    ///     The stand-in log: keeps every info/error entry and every performance measurement in memory;
    ///     when Echo is set, it also writes each entry there (e.g. Console.Out).
    /// </summary>
    public class MemoryLoggingService : ILoggingService, IPerformanceLoggingService
    {
        private readonly List<LogEntry> entries = new List<LogEntry>();
        private readonly List<PerformanceLogEntry> performanceEntries = new List<PerformanceLogEntry>();
        private readonly object sync = new object();

        /// <summary>Where each entry is also written (null: nowhere).</summary>
        public TextWriter Echo { get; set; }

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

        /// <summary>The performance measurements, in the order they were started.</summary>
        public IReadOnlyList<PerformanceLogEntry> PerformanceEntries
        {
            get
            {
                lock (sync)
                {
                    return performanceEntries.ToList();
                }
            }
        }

        public void LogInfo(string message, Originator originator)
        {
            Add(new LogEntry(false, message, originator, null));
        }

        public void LogError(string message, Originator originator, Exception exception)
        {
            Add(new LogEntry(true, message, originator, exception));
        }

        public IPerformanceLog Log(string tag, Originator originator, params string[] parameters)
        {
            var entry = new PerformanceLogEntry(tag, originator, parameters ?? new string[0]);
            lock (sync)
            {
                performanceEntries.Add(entry);
            }

            return entry;
        }

        private void Add(LogEntry entry)
        {
            lock (sync)
            {
                entries.Add(entry);
            }

            Echo?.WriteLine(entry);
        }
    }
}
