// Stand-in for an entry of the host's log (Maps.Common.Wpf.Controls.Primitives.Logging), as MemoryLoggingService keeps it.
using System;
using Maps.Common.Services.Logging;

namespace Maps.Common.Wpf.Controls.Primitives.Logging
{
    /// <summary>One info or error entry of MemoryLoggingService.</summary>
    public class LogEntry
    {
        public LogEntry(bool isError, string message, Originator originator, Exception exception)
        {
            IsError = isError;
            Message = message;
            Originator = originator;
            Exception = exception;
        }

        public bool IsError { get; }

        public string Message { get; }

        public Originator Originator { get; }

        public Exception Exception { get; }

        public override string ToString()
        {
            var text = (IsError ? "ERROR " : "INFO  ") + "[" + Originator + "] " + Message;
            return Exception == null ? text : text + " (" + Exception.GetType().Name + ": " + Exception.Message + ")";
        }
    }
}
