// Stand-in for SystemWrapper.Diagnostics.ProcessWrap: starts a System.Diagnostics.Process with the start settings given.
using System;
using System.Diagnostics;
using SystemInterface.Diagnostics;

namespace SystemWrapper.Diagnostics
{
    public class ProcessWrap : IProcess
    {
        public ProcessStartInfoWrap StartInfo { get; set; }

        public bool Start()
        {
            if (this.StartInfo == null)
            {
                throw new InvalidOperationException("No start information has been set for the process.");
            }

            // The started Process is discarded, so nothing can wait for, inspect or stop it
            // afterwards, unlike SystemWrapper's ProcessWrap, which keeps the Process instance it
            // wraps.
            var process = Process.Start(this.StartInfo.ToProcessStartInfo());
            return process != null;
        }
    }
}
