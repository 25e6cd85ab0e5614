// Stand-in for the host's processing job director (Maps.Common.PerseusBase): queues processing jobs (run by the job
// engines added through IAddJobEngineService) and tells when one completes.
using System;

namespace Maps.Common.PerseusBase
{
    public interface IProcessingJobDirector
    {
        event EventHandler<JobEventArgs> JobCompleted;

        void QueueJob(IJob job);
    }
}
