// Stand-in for a processing job of the host's own (Maps.Common.PerseusBase), e.g. a stitch of the stitching service: a
// named job that carries its work. The stand-in ProcessingJobDirector runs it itself (no plug-in's job engine serves it).
using System;
using Maps.Plugins.Data.Job;

namespace Maps.Common.PerseusBase
{
    public class ProcessingJob : JobBase
    {
        private readonly string displayName;
        private readonly Action work;

        public ProcessingJob(string displayName, Action work)
        {
            this.displayName = displayName;
            this.work = work ?? throw new ArgumentNullException(nameof(work));
            this.CanBeStarted = true;
            this.JobState = JobState.Idle;
        }

        public override string DisplayName
        {
            get { return this.displayName; }
        }

        /// <summary>Does the job's work; called by the director when it runs the job.</summary>
        public void Run()
        {
            this.work();
        }
    }
}
