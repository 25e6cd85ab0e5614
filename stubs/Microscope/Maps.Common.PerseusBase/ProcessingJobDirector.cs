// Stand-in for the host's processing job director (Maps.Common.PerseusBase): an in-memory queue that runs each queued
// job, one at a time in queue order, on the first added job engine that can serve it (a ProcessingJob of the host's
// own, e.g. a stitch, it runs itself), and relays the outcome (JobStarted, then JobCompleted, JobStopped or Error).
// Engines may finish on another thread (StitchAllAdjustmentJobEngine works on the thread pool): the events are raised on
// the thread the engine reports on; WaitUntilIdle waits for the queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Maps.Common.PerseusBase
{
    public class ProcessingJobDirector : IProcessingJobDirector
    {
        private readonly object sync = new object();
        private readonly JobEngineService engineService;
        private readonly Queue<IJob> waiting = new Queue<IJob>();
        private readonly List<IJob> finished = new List<IJob>();
        private readonly ManualResetEventSlim idle = new ManualResetEventSlim(true);
        private IJob currentJob;

        public ProcessingJobDirector(JobEngineService engineService)
        {
            this.engineService = engineService ?? throw new ArgumentNullException(nameof(engineService));
        }

        public event EventHandler<JobEventArgs> JobStarted;

        public event EventHandler<JobEventArgs> JobCompleted;

        public event EventHandler<JobEventArgs> JobStopped;

        public event EventHandler<JobErrorEventArgs> Error;

        public JobState State
        {
            get
            {
                lock (this.sync)
                {
                    return this.currentJob != null ? JobState.Running : JobState.Idle;
                }
            }
        }

        /// <summary>The jobs that have run (completed, stopped or failed), in the order they ended.</summary>
        public IList<IJob> FinishedJobs
        {
            get
            {
                lock (this.sync)
                {
                    return this.finished.ToList();
                }
            }
        }

        public void QueueJob(IJob job)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            lock (this.sync)
            {
                job.IsScheduled = true;
                this.waiting.Enqueue(job);
                this.idle.Reset();
            }

            this.StartNext();
        }

        /// <summary>Waits until no job is waiting or running; false when the time ran out first.</summary>
        public bool WaitUntilIdle(TimeSpan timeout)
        {
            return this.idle.Wait(timeout);
        }

        private void StartNext()
        {
            IJob job;
            IJobEngine engine;
            lock (this.sync)
            {
                if (this.currentJob != null)
                {
                    return;
                }

                if (this.waiting.Count == 0)
                {
                    this.idle.Set();
                    return;
                }

                job = this.waiting.Dequeue();
                engine = this.engineService.FindEngine(job);
                this.currentJob = job;
            }

            if (job is ProcessingJob ownJob)
            {
                this.JobStarted?.Invoke(this, new JobEventArgs(job));
                Exception error = null;
                try
                {
                    ownJob.Run();
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                this.Finish(job, null, error);
                return;
            }

            if (engine == null || !engine.CheckPrerequisites(job, out _) || !engine.CanStart)
            {
                this.Finish(job, null, new InvalidOperationException("No job engine can run the job '" + job.DisplayName + "'."));
                return;
            }

            engine.Completed += this.Engine_Completed;
            engine.Stopped += this.Engine_Stopped;
            engine.Error += this.Engine_Error;
            this.JobStarted?.Invoke(this, new JobEventArgs(job));
            try
            {
                engine.Start(job);
            }
            catch (Exception ex)
            {
                this.Finish(job, engine, ex);
            }
        }

        private void Engine_Completed(object sender, EventArgs e)
        {
            this.Finish(this.currentJob, (IJobEngine)sender, null);
        }

        private void Engine_Stopped(object sender, EventArgs e)
        {
            this.Finish(this.currentJob, (IJobEngine)sender, null, stopped: true);
        }

        private void Engine_Error(object sender, JobErrorEventArgs e)
        {
            this.Finish(this.currentJob, (IJobEngine)sender, e.Exception);
        }

        private void Finish(IJob job, IJobEngine engine, Exception error, bool stopped = false)
        {
            lock (this.sync)
            {
                if (job == null || this.currentJob != job)
                {
                    return;
                }

                this.currentJob = null;
                this.finished.Add(job);
                job.CanBeStarted = false;
            }

            if (engine != null)
            {
                engine.Completed -= this.Engine_Completed;
                engine.Stopped -= this.Engine_Stopped;
                engine.Error -= this.Engine_Error;
            }

            if (error != null)
            {
                this.Error?.Invoke(this, new JobErrorEventArgs(error));
            }
            else if (stopped)
            {
                this.JobStopped?.Invoke(this, new JobEventArgs(job));
            }
            else
            {
                job.JobState = JobState.Completed;
                this.JobCompleted?.Invoke(this, new JobEventArgs(job));
            }

            this.StartNext();
        }
    }
}
