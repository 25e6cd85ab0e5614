// Stand-in for the host's log (Maps.Common.Services.Logging): info and error entries, tagged with their originator.
using System;

namespace Maps.Common.Services.Logging
{
    /// <summary>The host's application log.</summary>
    public interface ILoggingService
    {
        void LogInfo(string message, Originator originator);

        void LogError(string message, Originator originator, Exception exception);
    }
}
