// Stand-in for the host's job error event arguments (Maps.Common.PerseusBase): the exception a job failed with.
using System;

namespace Maps.Common.PerseusBase
{
    public class JobErrorEventArgs : EventArgs
    {
        public JobErrorEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; }
    }
}
