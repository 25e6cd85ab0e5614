// Stand-in for one running performance measurement of the host (Rendario.Applications.Common.Services.PerformanceLoggingService); src ends it with using/Dispose.
using System;

namespace Rendario.Applications.Common.Services.PerformanceLoggingService
{
    /// <summary>One running measurement; Dispose ends it.</summary>
    public interface IPerformanceLog : IDisposable
    {
    }
}
