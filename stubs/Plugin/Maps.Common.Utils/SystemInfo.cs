// Stand-in for the host's system information helper (Maps.Common.Utils): the operating system's name.
using System;

namespace Maps.Common.Utils
{
    /// <summary>Information about the machine.</summary>
    public static class SystemInfo
    {
        /// <summary>A readable name of the operating system (stand-in: Environment.OSVersion).</summary>
        public static string GetOSFriendlyName()
        {
            return Environment.OSVersion.VersionString;
        }
    }
}
