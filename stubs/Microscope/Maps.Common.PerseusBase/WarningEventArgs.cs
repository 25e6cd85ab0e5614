// Stand-in for the host's job warning event arguments (Maps.Common.PerseusBase): the warning a job engine reports.
using System;

namespace Maps.Common.PerseusBase
{
    public class WarningEventArgs : EventArgs
    {
        public WarningEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}
