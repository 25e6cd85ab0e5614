// Stand-in for SystemInterface.Diagnostics.IProcess (the SystemWrapper package's testable face of
// System.Diagnostics.Process): only the members the plug-in uses.
using SystemWrapper.Diagnostics;

namespace SystemInterface.Diagnostics
{
    public interface IProcess
    {
        ProcessStartInfoWrap StartInfo { get; set; }

        bool Start();
    }
}
