// Stand-in for one measurement of the host's performance log (Maps.Common.Wpf.Controls.Primitives.Logging): nothing is measured.
using Rendario.Applications.Common.Services.PerformanceLoggingService;

namespace Maps.Common.Wpf.Controls.Primitives.Logging
{
    /// <summary>One measurement of MemoryLoggingService: nothing is kept; Dispose ends it.</summary>
    public class PerformanceLogEntry : IPerformanceLog
    {
        public void Dispose()
        {
        }
    }
}
