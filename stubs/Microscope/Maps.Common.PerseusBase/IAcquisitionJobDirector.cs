// Stand-in for the host's acquisition job director (Maps.Common.PerseusBase): the queue of acquisition jobs and its events.
using System;
using System.Collections.Generic;

namespace Maps.Common.PerseusBase
{
    public interface IAcquisitionJobDirector
    {
        JobState State { get; }

        IList<IJob> QueuedJobs { get; }

        event EventHandler StateChanged;

        event EventHandler<JobEventArgs> JobStarted;

        event EventHandler<JobEventArgs> JobStopped;

        event EventHandler<JobEventArgs> JobCompleted;

        /// <summary>Raised when the director has run all the jobs it was started on.</summary>
        event EventHandler Completed;

        event EventHandler<JobErrorEventArgs> Error;

        T FindJob<T>(Func<T, bool> predicate) where T : class, IJob;

        bool CanPreemptJob(IJob job);

        void PreemptJob(IJob job);

        void DequeueJobs(IEnumerable<IJob> jobs);
    }
}
