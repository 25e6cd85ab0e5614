// Stand-in for the host's job event arguments (Maps.Common.PerseusBase): names the job an event is about.
using System;

namespace Maps.Common.PerseusBase
{
    public class JobEventArgs : EventArgs
    {
        public JobEventArgs(IJob job)
        {
            this.Job = job;
        }

        public IJob Job { get; }
    }
}
