// Stand-in for the host's acquisition job director (Maps.Common.PerseusBase): an in-memory job queue. It holds the jobs
// given to it (scheduled = queued for acquisition, or not), runs jobs synchronously when asked (Start, PreemptJob,
// RunJobs) and raises its events as it goes. State: Running while it runs a job; Loaded when it holds scheduled jobs
// (waiting or done); Idle otherwise. A job that has run is Completed and can no longer be started.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Maps.Common.PerseusBase
{
    public class AcquisitionJobDirector : IAcquisitionJobDirector
    {
        private readonly object sync = new object();
        private readonly List<IJob> jobs = new List<IJob>();
        private JobState state = JobState.Idle;
        private bool running;

        public JobState State
        {
            get { return this.state; }
        }

        /// <summary>A copy of the jobs the director holds, in queue order.</summary>
        public IList<IJob> QueuedJobs
        {
            get
            {
                lock (this.sync)
                {
                    return this.jobs.ToList();
                }
            }
        }

        public event EventHandler StateChanged;

        public event EventHandler<JobEventArgs> JobStarted;

        public event EventHandler<JobEventArgs> JobStopped;

        public event EventHandler<JobEventArgs> JobCompleted;

        public event EventHandler Completed;

        public event EventHandler<JobErrorEventArgs> Error;

        /// <summary>Holds the job (if not held yet) without scheduling it.</summary>
        public void AddJob(IJob job)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            lock (this.sync)
            {
                if (!this.jobs.Contains(job))
                {
                    this.jobs.Add(job);
                }
            }

            this.UpdateState();
        }

        /// <summary>Holds the job (if not held yet) and schedules it at the end of the queue (if not scheduled yet).</summary>
        public void QueueJob(IJob job)
        {
            this.AddJob(job);
            if (!job.IsScheduled)
            {
                // a job newly scheduled joins the end of the queue, so jobs run in the order they were queued
                lock (this.sync)
                {
                    this.jobs.Remove(job);
                    this.jobs.Add(job);
                }

                job.IsScheduled = true;
            }

            this.UpdateState();
        }

        /// <summary>Lets go of the job altogether (e.g. its layer was deleted).</summary>
        public void RemoveJob(IJob job)
        {
            lock (this.sync)
            {
                this.jobs.Remove(job);
            }

            this.UpdateState();
        }

        public T FindJob<T>(Func<T, bool> predicate) where T : class, IJob
        {
            return this.QueuedJobs.OfType<T>().FirstOrDefault(predicate);
        }

        public bool CanPreemptJob(IJob job)
        {
            lock (this.sync)
            {
                return job != null && !this.running && this.jobs.Contains(job) && job.CanBeStarted;
            }
        }

        /// <summary>Runs the job at once, ahead of the queue.</summary>
        public void PreemptJob(IJob job)
        {
            if (!this.CanPreemptJob(job))
            {
                throw new InvalidOperationException("The job cannot be preempted.");
            }

            job.IsScheduled = true;
            this.RunJobs(new[] { job });
        }

        /// <summary>Takes the jobs out of the queue: they stay held, unscheduled.</summary>
        public void DequeueJobs(IEnumerable<IJob> jobsToDequeue)
        {
            foreach (var job in jobsToDequeue.ToList())
            {
                job.IsScheduled = false;
            }

            this.UpdateState();
        }

        /// <summary>Starts the queue: runs every scheduled job that can be started, in queue order.</summary>
        public void Start()
        {
            this.RunJobs(this.QueuedJobs.Where(j => j.IsScheduled && j.CanBeStarted).ToList());
        }

        /// <summary>
        /// Runs the jobs one after the other: JobStarted, the work (an AcquisitionJob acquires its tile layer), then
        /// JobCompleted; a job that throws is stopped (JobStopped, then Error). Completed is raised at the end.
        /// </summary>
        public void RunJobs(IEnumerable<IJob> jobsToRun)
        {
            lock (this.sync)
            {
                if (this.running)
                {
                    throw new InvalidOperationException("The director is already running jobs.");
                }

                this.running = true;
            }

            try
            {
                this.UpdateState();
                foreach (var job in jobsToRun.ToList())
                {
                    this.RunJob(job);
                }
            }
            finally
            {
                lock (this.sync)
                {
                    this.running = false;
                }

                this.UpdateState();
            }

            this.Completed?.Invoke(this, EventArgs.Empty);
        }

        private void RunJob(IJob job)
        {
            job.JobState = JobState.Running;
            job.Progress = 0.0;
            this.JobStarted?.Invoke(this, new JobEventArgs(job));
            try
            {
                (job as AcquisitionJob)?.Run();
            }
            catch (Exception ex)
            {
                job.JobState = JobState.Idle;
                this.JobStopped?.Invoke(this, new JobEventArgs(job));
                this.Error?.Invoke(this, new JobErrorEventArgs(ex));
                return;
            }

            job.Progress = 1.0;
            job.JobState = JobState.Completed;
            job.CanBeStarted = false;
            this.JobCompleted?.Invoke(this, new JobEventArgs(job));
        }

        private void UpdateState()
        {
            JobState newState;
            lock (this.sync)
            {
                newState = this.running
                    ? JobState.Running
                    : this.jobs.Any(j => j.IsScheduled) ? JobState.Loaded : JobState.Idle;
                if (newState == this.state)
                {
                    return;
                }

                this.state = newState;
            }

            this.StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
