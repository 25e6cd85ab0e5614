/*
 * Logs info messages, errors with an optional exception, and performance entries identified by a
 * tag with optional string parameters.
 */
using System;
using Rendario.Applications.Common.Services.PerformanceLoggingService;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public interface IATLoggingService
    {
        void Info(string logMessage);

        void Error(string logMessage, Exception exception = null);

        IPerformanceLog LogPerformance(string tag, params string[] param);
    }
}
