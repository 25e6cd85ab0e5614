// Stand-in for the host's static log helper (Maps.Logging.LogHelper): writes an exception entry to the trace log.
using System;
using System.Diagnostics;

namespace Maps.Logging.LogHelper
{
    /// <summary>Static logging helper used by the plug-in's older steps.</summary>
    public static class LogHelper
    {
        /// <summary>Writes an error entry with its source and exception (stand-in: to System.Diagnostics.Trace).</summary>
        public static void WriteException(string message, string source, Exception exception)
        {
            Trace.TraceError("{0}: {1} {2}", source, message, exception);
        }
    }
}
