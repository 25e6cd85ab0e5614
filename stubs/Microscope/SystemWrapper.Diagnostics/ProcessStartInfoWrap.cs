// Stand-in for SystemWrapper.Diagnostics.ProcessStartInfoWrap: the start settings of a process, as the plug-in sets them,
// handed on to System.Diagnostics.ProcessStartInfo.
using System.Diagnostics;

namespace SystemWrapper.Diagnostics
{
    public class ProcessStartInfoWrap
    {
        public string FileName { get; set; }

        public bool UseShellExecute { get; set; }

        public ProcessStartInfo ToProcessStartInfo()
        {
            return new ProcessStartInfo
            {
                FileName = this.FileName,
                UseShellExecute = this.UseShellExecute
            };
        }
    }
}
