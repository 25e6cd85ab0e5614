/*
 * Forwards info, error and performance log calls to the shared logging and performance-logging
 * services. Each entry is stamped with one fixed ArrayTomo originator so entries from this plugin
 * can be told apart. The class keeps no other state.
 */
using System;
using Rendario.Applications.Common.Services.PerformanceLoggingService;
using Maps.Common.Services.Logging;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public class ATLoggingService : IATLoggingService
    {
        private readonly IPerformanceLoggingService performanceLoggingService;
        private readonly ILoggingService loggingService;
        /// <summary>
        /// Every call below passes this same originator, so changing it relabels all log and
        /// performance entries from this service.
        /// </summary>
        private readonly Originator loggingOriginator = Originator.ArrayTomo;

        public ATLoggingService(IPerformanceLoggingService performanceLoggingService, ILoggingService loggingService)
        {
            this.performanceLoggingService = performanceLoggingService;
            this.loggingService = loggingService;
        }
        
        public void Info(string logMessage)
        {
            loggingService.LogInfo(logMessage, loggingOriginator);
        }

        public void Error(string logMessage, Exception exception = null)
        {
            loggingService.LogError(logMessage, loggingOriginator, exception);
        }

        public IPerformanceLog LogPerformance(string tag, params string[] param)
        {
            return performanceLoggingService.Log(tag, loggingOriginator, param);
        }
    }
}
