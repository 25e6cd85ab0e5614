/*
 * Routes plugin log messages to the shared logging service and tags each one as automatically
 * originated; Error can also attach an optional exception.
 */
using System;
using Maps.Common.Services;
using Maps.Common.Services.Logging;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin
{
    internal static class Log
    {
        /// <summary>
        /// Looked up again on every access rather than cached.
        /// </summary>
        private static ILoggingService loggingService { get { return MapsServices.GetService<ILoggingService>(); } }

        public static void Info(string logMessage)
        {
            loggingService.LogInfo(logMessage, Originator.Automatic);
        }

        public static void Error(string logMessage, Exception exception = null)
        {
            loggingService.LogError(logMessage, Originator.Automatic, exception);
        }
    }
}
