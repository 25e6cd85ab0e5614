// Stand-in for the host's service telling whether the job queue is busy (Maps.Common.PerseusBase).
using System;

namespace Maps.Common.PerseusBase
{
    public interface IJobQueueIsBusyService
    {
        bool JobQueueIsBusy { get; }

        event EventHandler JobQueueIsBusyChanged;
    }
}
