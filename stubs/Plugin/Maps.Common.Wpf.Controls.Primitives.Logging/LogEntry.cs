// Stand-in for an entry of the host's log (Maps.Common.Wpf.Controls.Primitives.Logging), as MemoryLoggingService keeps it.
namespace Maps.Common.Wpf.Controls.Primitives.Logging
{
    /// <summary>One info or error entry of MemoryLoggingService.</summary>
    public class LogEntry
    {
        public LogEntry(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
