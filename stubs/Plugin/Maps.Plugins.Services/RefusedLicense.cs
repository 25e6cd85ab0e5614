// Stand-in for a licence of the host (Maps.Plugins.Services): never activated.
using Maps.Licensing.Interfaces;

namespace Maps.Plugins.Services
{
    /// <summary>A licence that is never activated (what RefusingLicenseService hands out).</summary>
    public sealed class RefusedLicense : ILicense
    {
        public bool IsActivated
        {
            get { return false; }
        }
    }
}
