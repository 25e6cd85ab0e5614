/*
 * Starts a performance log entry through the shared performance logging service with a tag and any
 * extra string parameters, tags it as automatically originated, and returns the service's
 * IPerformanceLog.
 */
using Rendario.Applications.Common.Services.PerformanceLoggingService;
using Maps.Common.Services;
using Maps.Common.Services.Logging;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin
{
    internal static class Performance
    {
        private static IPerformanceLoggingService PerformanceLoggingService { get { return MapsServices.GetService<IPerformanceLoggingService>(); } }

        public static IPerformanceLog Log(string tag, params string[] param)
        {
            return PerformanceLoggingService.Log(tag, Originator.Automatic, param);
        }
    }
}
