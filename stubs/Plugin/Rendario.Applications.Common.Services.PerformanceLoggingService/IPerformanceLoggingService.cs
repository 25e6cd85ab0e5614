// Stand-in for the host's performance log (Rendario.Applications.Common.Services.PerformanceLoggingService): times a tagged operation.
using Maps.Common.Services.Logging;

namespace Rendario.Applications.Common.Services.PerformanceLoggingService
{
    /// <summary>Times operations: Log starts a measurement, disposing the returned log ends it.</summary>
    public interface IPerformanceLoggingService
    {
        IPerformanceLog Log(string tag, Originator originator, params string[] parameters);
    }
}
