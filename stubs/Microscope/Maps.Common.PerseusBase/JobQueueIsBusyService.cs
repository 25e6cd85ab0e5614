// Stand-in for the host's job-queue-is-busy service (Maps.Common.PerseusBase): busy while the given acquisition job
// director runs jobs; JobQueueIsBusy can also be set directly. JobQueueIsBusyChanged fires on each change.
using System;

namespace Maps.Common.PerseusBase
{
    public class JobQueueIsBusyService : IJobQueueIsBusyService
    {
        private bool jobQueueIsBusy;

        public JobQueueIsBusyService()
        {
        }

        public JobQueueIsBusyService(AcquisitionJobDirector acquisitionJobDirector)
        {
            if (acquisitionJobDirector == null)
            {
                throw new ArgumentNullException(nameof(acquisitionJobDirector));
            }

            acquisitionJobDirector.StateChanged += (o, e) =>
                this.JobQueueIsBusy = acquisitionJobDirector.State == JobState.Running;
        }

        public event EventHandler JobQueueIsBusyChanged;

        public bool JobQueueIsBusy
        {
            get
            {
                return this.jobQueueIsBusy;
            }

            set
            {
                if (this.jobQueueIsBusy != value)
                {
                    this.jobQueueIsBusy = value;
                    this.JobQueueIsBusyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
